/*
 * Singleton panel that stacks mining-robot progress bars above the gold mine's screen position and
 * shows or hides them. Visibility is recomputed every LateUpdate from the caller's request and the
 * game state. It is applied only through CanvasGroup alpha, so hidden bars keep existing and
 * updating.
 */
using System.Collections.Generic;
using UnityEngine;

public class MiningRobotSliderPanel : MonoBehaviour
{
    public static MiningRobotSliderPanel instance;

    public List<MiningRobotProgressSlider> sliderList = new List<MiningRobotProgressSlider>();

    public float sliderDistance = 100f;

    /// <summary>
    /// The caller's show or hide request; it is combined with the game state each time visibility
    /// is recomputed.
    /// </summary>
    private bool slidersRequested = true;
    private CanvasGroup visibilityGroup;

    private void Awake()
    {
        instance = this;
        visibilityGroup = GetComponent<CanvasGroup>();
        if (!visibilityGroup)
            visibilityGroup = gameObject.AddComponent<CanvasGroup>();
        // The group never takes input or blocks raycasts, so the bars cannot intercept clicks.
        visibilityGroup.interactable = false;
        visibilityGroup.blocksRaycasts = false;
        RefreshVisibility();
    }

    private void LateUpdate()
    {
        RefreshVisibility();
    }

    private void RefreshVisibility()
    {
        if (!visibilityGroup)
            return;
        var manager = GameManager.instance;
        var visible = slidersRequested
            && manager
            && !manager.paused
            && !manager.ProgressWindowOpen
            && manager.thisGamePlayingState != GameManager.GamePlayingState.GameWin
            && manager.thisGamePlayingState == GameManager.GamePlayingState.Playing;
        // Only alpha changes, so bars keep their positions and values while invisible.
        visibilityGroup.alpha = visible ? 1 : 0;
    }

    public void AddMiningRobotProgressSlider(MiningRobotProgressSlider slider)
    {
        sliderList.Add(slider);
        SetSliderPos();
    }

    public void RemoveMiningRobotProgressSlider(MiningRobotProgressSlider slider)
    {
        sliderList.Remove(slider);
        SetSliderPos();
    }

    public void SetSliderPos()
    {
        // The base point is one world unit above the gold mine in screen pixels. Example: the
        // third bar (i = 2) sits 200 pixels above it.
        Vector2 vector = Camera.main.WorldToScreenPoint(Mine.goldMine.transform.position + new Vector3(0f, 1f, 0f)) + new Vector3(0f, 0f, 0f);
        // Positions are recomputed only when a bar is added or removed, not every frame.
        for (var i = 0; i < sliderList.Count; i++)
        {
            sliderList[i].transform.position = vector + new Vector2(0f, i * sliderDistance);
        }
    }

    public void HideSliders()
    {
        slidersRequested = false;
        RefreshVisibility();
    }

    public void ShowSliders()
    {
        slidersRequested = true;
        RefreshVisibility();
    }
}
