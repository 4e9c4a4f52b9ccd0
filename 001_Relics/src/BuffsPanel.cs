/*
 * Lays out the relic buff rows and decides which of them show. Awake makes the panel fully
 * transparent and click-through; nothing in this class makes it visible again. Start collects the
 * child BuffContainer rows and runs CheckBuffs, which other code can call again. For each row,
 * CheckBuffs sets the row active when its matching RelicManager value is positive, refreshes the
 * row's text, and then stacks the rows by position.
 */
using System.Collections.Generic;
using UnityEngine;

public class BuffsPanel : MonoBehaviour
{
    public static BuffsPanel instance;
    /// <summary>
    /// Vertical step, in local units, between consecutive visible rows.
    /// </summary>
    public float containerDistance = 80;
    /// <summary>
    /// Public, but Start replaces it with a fresh list, so entries assigned in the inspector are
    /// discarded.
    /// </summary>
    public List<BuffContainer> buffContainersList;

    private void Awake()
    {
        instance = this;
        // Adds a CanvasGroup if none exists. Alpha 0 with interaction and raycasts off hides the
        // panel without deactivating it, so the rows still update.
        CanvasGroup _canvasGroup = GetComponent<CanvasGroup>();
        if (!_canvasGroup) _canvasGroup = gameObject.AddComponent<CanvasGroup>();
        _canvasGroup.alpha = 0;
        _canvasGroup.interactable = false;
        _canvasGroup.blocksRaycasts = false;
    }

    // Start is called before the first frame update
    void Start()
    {
        buffContainersList = new List<BuffContainer>();
        // The parameterless GetComponentsInChildren skips inactive objects. A row already disabled
        // when Start runs is never collected and never shown by CheckBuffs. A BuffContainer on
        // this object itself would also be included.
        buffContainersList.AddRange(GetComponentsInChildren<BuffContainer>());
        CheckBuffs();
    }
    
    public void CheckBuffs()
    {
        foreach (BuffContainer _buffContainer in buffContainersList)
        {
            switch (_buffContainer.thisBuffType)
            {
                case BuffContainer.BuffType.GoldenBullet:
                    // These two branches call SetActive directly but follow the same rule as
                    // CheckActive: a value above zero shows the row.
                    _buffContainer.gameObject.SetActive(RelicManager.instance.goldenBullet > 0);
                    break;
                case BuffContainer.BuffType.CowardsBadge:
                    _buffContainer.gameObject.SetActive(RelicManager.instance.cowardsBadge > 0);
                    break;
                case BuffContainer.BuffType.MotherBoard:
                    CheckActive(_buffContainer.gameObject, RelicManager.instance.motherBoard);
                    break;
                case BuffContainer.BuffType.BossProtocol:
                    CheckActive(_buffContainer.gameObject, RelicManager.instance.bossProtocal);
                    break;
                case BuffContainer.BuffType.IronBlock:
                    CheckActive(_buffContainer.gameObject, RelicManager.instance.ironBlock);
                    break;
                case BuffContainer.BuffType.EnergyCondenser:
                    CheckActive(_buffContainer.gameObject, RelicManager.instance.energyCondenser);
                    break;
                case BuffContainer.BuffType.Wrench:
                    CheckActive(_buffContainer.gameObject, RelicManager.instance.wrench);
                    break;
                case BuffContainer.BuffType.GoldenDagger:
                    CheckActive(_buffContainer.gameObject, RelicManager.instance.goldenDagger);
                    break;
                case BuffContainer.BuffType.ShockWave:
                    CheckActive(_buffContainer.gameObject, RelicManager.instance.shockwave);
                    break;
                case BuffContainer.BuffType.MachineLearning:
                    CheckActive(_buffContainer.gameObject, RelicManager.instance.machineLearning);
                    break;
                case BuffContainer.BuffType.Lubricant:
                    CheckActive(_buffContainer.gameObject, RelicManager.instance.lubricant);
                    break;
                case BuffContainer.BuffType.Catalyst:
                    CheckActive(_buffContainer.gameObject, RelicManager.instance.catalyst);
                    break;
                case BuffContainer.BuffType.SharpeningStone:
                    CheckActive(_buffContainer.gameObject, RelicManager.instance.sharpeningStone);
                    break;
                case BuffContainer.BuffType.Battery:
                    CheckActive(_buffContainer.gameObject, RelicManager.instance.battery);
                    break;
                case BuffContainer.BuffType.BackupPower:
                    CheckActive(_buffContainer.gameObject, RelicManager.instance.backupPower);
                    break;
                case BuffContainer.BuffType.EnergyRing:
                    CheckActive(_buffContainer.gameObject, RelicManager.instance.energyRing);
                    break;
                case BuffContainer.BuffType.Refinery:
                    CheckActive(_buffContainer.gameObject, RelicManager.instance.refinery);
                    break;
                case BuffContainer.BuffType.Preheat:
                    CheckActive(_buffContainer.gameObject, RelicManager.instance.preheat);
                    break;
                case BuffContainer.BuffType.Vengeance:
                    CheckActive(_buffContainer.gameObject, RelicManager.instance.vengeance);
                    break;
                case BuffContainer.BuffType.AlloyPickaxe:
                    CheckActive(_buffContainer.gameObject, RelicManager.instance.alloyPickaxe);
                    break;
                case BuffContainer.BuffType.GoldenSandpaper:
                    CheckActive(_buffContainer.gameObject, RelicManager.instance.goldenSandpaper);
                    break;
                case BuffContainer.BuffType.Dumbbell:
                    CheckActive(_buffContainer.gameObject, RelicManager.instance.dumbbell);
                    break;
                case BuffContainer.BuffType.Hatred:
                    CheckActive(_buffContainer.gameObject, RelicManager.instance.hatred);
                    break;
                case BuffContainer.BuffType.MineralResidue:
                    CheckActive(_buffContainer.gameObject, RelicManager.instance.mineralResidue);
                    break;
                case BuffContainer.BuffType.RiflingPolish:
                    CheckActive(_buffContainer.gameObject, RelicManager.instance.riflingPolish);
                    break;
                case BuffContainer.BuffType.ScrapeItAll:
                    CheckActive(_buffContainer.gameObject, RelicManager.instance.scrapeItAll);
                    break;
            }
            // Runs for hidden rows too, so each row's text is current whenever it is shown.
            _buffContainer.CheckBuff();
        }
        // Each row is placed at the count of active rows before it, and hidden rows do not advance
        // the count. Example: A shown, B hidden, C shown → A at y 0, B at y 80, C at y 80, so the
        // hidden B shares C's slot.
        int _activeCount = 0;
        foreach (BuffContainer _buffContainer in buffContainersList)
        {
            Component _container = _buffContainer;
            _container.transform.localPosition = new Vector3(0, _activeCount, 0) * containerDistance;
            if(_container.gameObject.activeSelf) _activeCount++;
        }
    }
    
    /// <summary>
    /// Zero or negative counts hide the container.
    /// </summary>
    private void CheckActive(GameObject container, float count)
    {
        container.gameObject.SetActive(count > 0);
    }
}
