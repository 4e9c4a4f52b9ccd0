using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Screen overlay under the game UI that holds the monster life bars. A scene copy registers
/// itself; otherwise the first use builds one.
/// </summary>
public class BottomEffectCanvas : MonoBehaviour
{
    static BottomEffectCanvas current;
    public GameObject monsterLifeSliderPanel;

    public static BottomEffectCanvas instance
    {
        get
        {
            if (current) return current;
            GameObject go = new GameObject("BottomEffectCanvas", typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler));
            Canvas canvas = go.GetComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // Below the game canvases, so panels and buttons cover the bars.
            canvas.sortingOrder = -10;
            CanvasScaler scaler = go.GetComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920f, 1080f);
            // Awake is idempotent; calling it here readies the panel whenever the engine runs it.
            go.AddComponent<BottomEffectCanvas>().Awake();
            return current;
        }
    }

    void Awake()
    {
        current = this;
        if (monsterLifeSliderPanel) return;
        monsterLifeSliderPanel = new GameObject("monsterLifeSliderPanel", typeof(RectTransform));
        RectTransform rect = (RectTransform)monsterLifeSliderPanel.transform;
        rect.SetParent(transform, false);
        rect.anchorMin = Vector2.zero; rect.anchorMax = Vector2.one;
        rect.offsetMin = rect.offsetMax = Vector2.zero;
    }
}
