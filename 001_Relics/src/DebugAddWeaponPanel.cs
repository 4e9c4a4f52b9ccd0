/*
 * Debug picker that lists every WeaponDataSO in Resources as a clickable container. Start hides
 * the template and clones it once per asset into the template's parent, then lays the clones out
 * in rows of seven. A pick adds the weapon through UpgradeManager unless MobileWeaponAccess
 * rejects it.
 */
using System.Collections.Generic;
using UnityEngine;

public class DebugAddWeaponPanel : MonoBehaviour
{
    public WeaponChooseContainer containerPrefab;
    public List<WeaponChooseContainer> containerList;
    public float containerDistance = 200;

    private void Start()
    {
        containerPrefab.gameObject.SetActive(false);
        SpawnContainers();
    }

    private void SpawnContainers()
    {
        // Removes containers from an earlier spawn, so a second call does not duplicate entries.
        foreach (var i in containerList)
        {
            if (i) Destroy(i.gameObject);
        }

        containerList = new List<WeaponChooseContainer>();
        foreach (var i in Resources.LoadAll<WeaponDataSO>("WeaponDataSOs"))
        {
            var newObject = Instantiate(containerPrefab, containerPrefab.transform.parent);
            newObject.gameObject.SetActive(true);
            newObject.SetWeaponDataSO(i);
            containerList.Add(newObject);
        }

        SortContainers();
    }

    private void SortContainers()
    {
        int x = 0;
        int y = 0;
        foreach (var i in containerList)
        {
            // Each offset is added to the position the clone copied from the template, so the grid
            // starts at the template. The eighth container (index 7) lands in column 0, row 1,
            // shifted down by containerDistance.
            i.transform.position += new Vector3(x, -y, 0) * containerDistance;
            x++;
            if (x >= 7)
            {
                x = 0;
                y++;
            }
        }
    }

    public void ChooseContainer(WeaponChooseContainer container)
    {
        if (!container || !container.currentWeaponDataSO)
        {
            return;
        }
        if (!MobileWeaponAccess.IsAllowed(container.currentWeaponDataSO))
        {
            MobileWeaponAccess.NotifyUnavailable(container.descText ? container.descText.font : null);
            return;
        }

        UpgradeManager.instance.AddWeapon(container.currentWeaponDataSO);
        GameManager.instance.EventOver();
        GameManager.instance.AddWeapon();
    }

    public void CloseButtonClick()
    {
        Destroy(gameObject);
        GameManager.instance.EventOver();
    }
}
