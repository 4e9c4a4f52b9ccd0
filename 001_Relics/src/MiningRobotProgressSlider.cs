/*
 * A progress bar for a mining robot that shows the robot's timer. It registers with the slider
 * panel when it is created and unregisters when it is removed, so the panel can restack its bars.
 */
using UnityEngine;
using UnityEngine.UI;

public class MiningRobotProgressSlider : MonoBehaviour
{
    public MiningRobot currentMiningRobot;

    public Slider miningRobotSlider;

    public static MiningRobotProgressSlider NewMiningRobotProgressSlider()
    {
        var miningRobotProgressSlider = Instantiate(Resources.Load<MiningRobotProgressSlider>("Prefab/ui/effect/miningRobotProgressSlider"), MiningRobotSliderPanel.instance.transform);
        miningRobotProgressSlider.SpawnSlider();
        return miningRobotProgressSlider;
    }

    private void FixedUpdate()
    {
        if (currentMiningRobot)
        {
            // The value is copied directly, so the slider's min and max on the prefab must match
            // the robot timer's range.
            miningRobotSlider.value = currentMiningRobot.timer;
        }
    }

    public void SpawnSlider()
    {
        MiningRobotSliderPanel.instance.AddMiningRobotProgressSlider(this);
    }

    public void RemoveSlider()
    {
        // It unregisters before it is destroyed, so the panel's list never holds this instance
        // after it is gone.
        MiningRobotSliderPanel.instance.RemoveMiningRobotProgressSlider(this);
        Destroy(gameObject);
    }
}
