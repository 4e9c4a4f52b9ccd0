/*
 * Pause menu. Resume destroys the menu and unpauses. Quit retires the run on an endless planet
 * outside the training range; otherwise it unpauses and kills the base. Options opens the options
 * panel inside this menu.
 */
using UnityEngine;

public class PausePanel : MonoBehaviour
{
    public static PausePanel instance;

    void Awake()
    {
        instance = this;
    }

    public void ResumeButtonClick()
    {
        Destroy(gameObject);
        GameManager.instance.GameUnPause();
    }

    public void QuitLevelButtonClick()
    {
        if (GameManager.instance.currentPlanetDataSO.endlessLevel && !TrainingRange.IsActive)
        {
            Destroy(gameObject);
            GameManager.instance.RetireEndlessRun();
            return;
        }
        Destroy(gameObject);
        GameManager.instance.GameUnPause();
        TheBase.instance.Dead();
    }

    public void OptionsButtonClick()
    {
        var optionsPanel = OptionsPanel.NewOptionsPanel();
        // Reparenting under this menu means destroying the menu also destroys the options panel.
        // Setting localPosition afterwards centres it, since changing the parent keeps the world
        // position.
        optionsPanel.transform.parent = transform;
        optionsPanel.transform.localPosition = Vector3.zero;
    }
}
