using Outpost4.Relics;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Offers one card per mining device of the current planet and applies the one picked. Awake
/// publishes the singleton that cards call on click, and Start hides the template and spawns the
/// cards. ChooseContainer records the pick as a decision, grants the matching device and raises a
/// supply-received relic event. It then ends the current event and completes the decision.
/// </summary>
public class MiningDeviceChoosePanel : MonoBehaviour
{
    public static MiningDeviceChoosePanel instance;

    public MiningDeviceChooseContainer containerPrefab;
    public List<MiningDeviceChooseContainer> containerList;

    void Awake()
    {
        // Each new panel overwrites the static, so cards always report to the most recently
        // awakened panel.
        instance = this;
    }

    void Start()
    {
        containerPrefab.gameObject.SetActive(false);
        SpawnContainers();
    }

    public void SpawnContainers()
    {
        foreach (MiningDeviceChooseContainer container in containerList)
        {
            if (container)
            {
                Destroy(container.gameObject);
            }
        }

        containerList = new List<MiningDeviceChooseContainer>();
        foreach (MiningDeviceDataSO miningDeviceDataSO in GameManager.instance.currentPlanetDataSO.miningDeviceDataSOs)
        {
            var container = Instantiate(containerPrefab, containerPrefab.transform.parent);
            container.SetMiningDeviceDataSO(miningDeviceDataSO);
            container.gameObject.SetActive(true);
            containerList.Add(container);
        }
    }


    public void ChooseContainer(MiningDeviceChooseContainer container)
    {
        // Unity defers Destroy to the end of the frame, so the rest of this method can still read
        // containerList and the card fields.
        Destroy(gameObject);
        List<string> options = new List<string>();
        // Offered options are the asset names of the cards in list order; cards already destroyed
        // or without an asset are skipped.
        foreach (MiningDeviceChooseContainer currentContainer in containerList)
        {
            if (currentContainer && currentContainer.miningDeviceDataSO)
            {
                options.Add(currentContainer.miningDeviceDataSO.name);
            }
        }

        var decision = EndlessRunExport.BeginDecision(
            "mining_device_supply", container.miningDeviceDataSO.name, options, 0);

        // A device key other than these three sets no device type here, but GetDevice below still
        // runs.
        switch (container.miningDeviceDataSO.deviceKey)
        {
            case "robot":
                MiningDeviceManager.instance.SetDevice(MiningDeviceManager.DeviceType.robot);
                break;
            case "goldRush":
                MiningDeviceManager.instance.SetDevice(MiningDeviceManager.DeviceType.goldRush);
                break;
            case "missileDrone":
                MiningDeviceManager.instance.SetDevice(MiningDeviceManager.DeviceType.missileDrone);
                break;
        }

        MiningDeviceManager.instance.GetDevice();

        var ctx = RelicContext.Capture();
        // The captured context is tagged as coming from the mining device choice before the relic
        // event is raised.
        ctx.supplyType = ToDoEventType.miningDeviceChoose;
        GameEvents.Raise(RelicEventType.SupplyReceived, ref ctx);

        GameManager.instance.EventOver();
        // Completing the decision comes last, after the device grant, the relic event and
        // EventOver.
        EndlessRunExport.CompleteDecision(decision);
    }
}
