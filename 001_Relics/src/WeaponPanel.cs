/*
 * Fills the weapon library with one container per WeaponDataSO found under Resources, ordered by
 * weaponLevel. The library refreshes on Start and on every enable. The first refresh spawns the
 * containers; later ones re-apply each container's own data so it redraws. Every refresh ends by
 * refreshing a child BulletTypeDisplayPanel, so its filter counts and visibility match the list.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class WeaponPanel : MonoBehaviour
{
    public WeaponDisplayContainer containerPrefab;
    public List<WeaponDisplayContainer> containerList;

    void Start()
    {
        // On first activation OnEnable runs before Start, so the containers are spawned there and
        // this call only redraws them.
        RefreshLibrary();
    }

    void OnEnable()
    {
        RefreshLibrary();
    }

    void RefreshLibrary()
    {
        if (containerList == null || containerList.Count == 0) SpawnContainers();
        else foreach (var container in containerList)
                if (container && container.weaponDataSO) container.SetWeaponDataSO(container.weaponDataSO);

        var filterLibrary = GetComponentInChildren<BulletTypeDisplayPanel>(true);
        if (filterLibrary) filterLibrary.Refresh();
    }

    void SpawnContainers()
    {
        // Removes any containers still listed before the list is rebuilt.
        foreach (var container in containerList)
            if (container) Destroy(container.gameObject);
        containerList = new List<WeaponDisplayContainer>();
        containerPrefab.gameObject.SetActive(false);

        var weaponDataSOs = Resources.LoadAll<WeaponDataSO>("WeaponDataSOs");
        var ordered = new List<WeaponDataSO>();
        ordered.AddRange(weaponDataSOs);
        // OrderBy is stable, so weapons with equal weaponLevel keep their load order.
        foreach (var weaponDataSO in ordered.OrderBy(a => a.weaponLevel).ToList())
        {
            // Clones go under the prefab's parent, so the hidden prefab stays in the same content
            // as its clones.
            var spawnedContainer = Instantiate(containerPrefab, containerPrefab.transform.parent);
            spawnedContainer.gameObject.SetActive(true);
            spawnedContainer.SetWeaponDataSO(weaponDataSO);
            spawnedContainer.gameObject.SetActive(true);
            containerList.Add(spawnedContainer);
        }
    }
}
