/*
 * Builds one WeaponDisplayContainer for each weapon-type upgrade branch the player holds and lays
 * the containers out in a centered row. Each container is linked both ways with the WeaponBase of
 * the same weapon type. SpawnContainers can run again to rebuild, because it first destroys the
 * previous containers. The panel starts invisible and ignores input through its CanvasGroup.
 */
using System.Collections.Generic;
using UnityEngine;

public class WeaponDisplayPanel : MonoBehaviour
{
    public static WeaponDisplayPanel instance;

    public WeaponDisplayContainer containerPrefab;

    public List<WeaponDisplayContainer> containerList;
    public float containerDistance = 200f;

    private void Awake()
    {
        instance = this;

        // Hides the panel through a CanvasGroup, added if missing, instead of deactivating it, so
        // the GameObject stays active and Start still spawns containers.
        var panelGroup = GetComponent<CanvasGroup>();
        if (!panelGroup) panelGroup = gameObject.AddComponent<CanvasGroup>();
        panelGroup.alpha = 0f;
        panelGroup.interactable = false;
        panelGroup.blocksRaycasts = false;
    }

    private void Start()
    {
        // The prefab is an inactive template, and each clone is activated separately.
        containerPrefab.gameObject.SetActive(false);
        SpawnContainers();
    }

    public void SpawnContainers()
    {
        foreach (var container in containerList)
        {
            if (container)
            {
                Destroy(container.gameObject);
            }
        }

        containerList = new List<WeaponDisplayContainer>();
        containerPrefab.gameObject.SetActive(false);
        foreach (var branch in UpgradeManager.instance.currentGotBranchDataSOsList)
        {
            if (branch.thisUpgradeBranchType == UpgradeBranchType.Weapon)
            {
                var container = Instantiate(containerPrefab, transform);
                container.gameObject.SetActive(true);
                container.SetUpgradeBranchDataSO(branch);
                containerList.Add(container);
            }
        }

        SortContainers();

        foreach (var container in containerList)
        {
            // Every container is checked against every weapon. If several weapons share a type,
            // the last match in weaponsList becomes the container's weaponBase, while each of
            // those weapons points back to the container.
            foreach (var weaponBase in WeaponManager.instance.weaponsList)
            {
                if (container.currentUpgradeBranchDataSO.thisWeaponType == weaponBase.currentWeaponType)
                {
                    container.weaponBase = weaponBase;
                    weaponBase.weaponDisplayContainer = container;
                }
            }
        }
    }

    void SortContainers()
    {
        // Centers the row on zero: 3 containers at 200 spacing give an offset of -200 and
        // positions -200, 0 and 200.
        float centerOffset = -(containerList.Count - 1) * 0.5f * containerDistance;
        for (int i = 0; i < containerList.Count; i++)
        {
            containerList[i].transform.localPosition = new Vector3(centerOffset + i * containerDistance, 0, 0);
        }
    }
}
