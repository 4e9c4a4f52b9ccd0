/*
 * Singleton effects canvas that hosts monster health bars, pooled coin-fly effects and one shared
 * detail tooltip. The tooltip is a RelicDetailPopup component that is added to `detailImage` only
 * when it is first needed. It runs in two modes. ShowDetail shows fixed text and clears the relic
 * owner. ShowRelicDetail records an owner, and Update then rebuilds that relic's text every 0.2
 * seconds until the owner is disabled or play leaves the Playing state.
 */
using Outpost4.Relics;
using UnityEngine;
using UnityEngine.UI;

public class EffectCanvas : MonoBehaviour
{
    public static EffectCanvas instance;
    /// <summary>
    /// Stays null until EnsureDetailPopup runs, so every path that shows the tooltip calls that
    /// method first.
    /// </summary>
    private RelicDetailPopup detailPopup;
    /// <summary>
    /// Non-null only in relic mode; Update checks it to decide whether to refresh or auto-hide the
    /// tooltip.
    /// </summary>
    private RelicDisplayContainer relicDetailOwner;
    /// <summary>
    /// Last text shown, kept so a refresh with unchanged text does not re-show the popup.
    /// </summary>
    private string lastRelicDetail;
    private float nextDetailRefresh;

    public MonsterLifeSlider monsterLifeSliderPrefab;

    public Image detailImage;

    public Text titleText;

    public Text descText;

    public GameObject monsterSlidersRoot;

    public CoinFlyEffect coinFlyEffectPrefab;

    public Transform effectPanel;

    public GameObject coinFlyEffectRoot;

    private void Awake()
    {
        instance = this;
    }


    public MonsterLifeSlider SpawnLifeSlider(Monster monster)
    {
        // The clone is placed under the prefab's own parent, so the prefab works as an in-scene
        // template.
        var monsterLifeSlider = Instantiate(monsterLifeSliderPrefab, monsterLifeSliderPrefab.transform.parent);
        monsterLifeSlider.gameObject.SetActive(true);
        monsterLifeSlider.SetMonster(monster);
        return monsterLifeSlider;
    }

    public void ShowDetail(string _title, string _desc, Vector2 pos)
    {
        // Clearing the owner stops Update from overwriting this fixed text with relic text.
        relicDetailOwner = null;
        EnsureDetailPopup();
        detailPopup.Show(_title, _desc, pos, true, null);
    }

    public void HideDetail()
    {
        relicDetailOwner = null;
        // If the popup has not been created yet, the image is hidden directly instead.
        if (detailPopup)
            detailPopup.Hide();
        else
            detailImage.gameObject.SetActive(false);
    }

    private void EnsureDetailPopup()
    {
        if (detailPopup)
            return;
        detailPopup = detailImage.gameObject.AddComponent<RelicDetailPopup>();
        detailPopup.Bind(titleText, descText);
    }

    public void ShowRelicDetail(RelicDisplayContainer owner)
    {
        if (!owner || !owner.currentRelicDataSO)
            return;
        EnsureDetailPopup();
        relicDetailOwner = owner;
        RefreshRelicDetail(true);
    }

    public void HideRelicDetail(RelicDisplayContainer owner)
    {
        // On mobile, a hide request from an owner that is still active is ignored, so the tooltip
        // stays open after the touch ends.
        if (MobilePlanetAccess.IsMobile && owner && owner.isActiveAndEnabled)
            return;
        // Only the owner currently shown can close the tooltip, so a late hide from a previously
        // shown relic leaves a newer one open.
        if (relicDetailOwner == owner)
            HideDetail();
    }

    private void Update()
    {
        if (!relicDetailOwner)
            return;
        if (!relicDetailOwner.isActiveAndEnabled || GameManager.instance.thisGamePlayingState != GameManager.GamePlayingState.Playing)
        {
            HideDetail();
        }
        else if (Time.unscaledTime >= nextDetailRefresh)
        {
            RefreshRelicDetail(false);
        }
    }

    private void RefreshRelicDetail(bool animate)
    {
        var relic = relicDetailOwner.currentRelicDataSO;
        var count = RelicManager.instance.GetRelicCount(relic.relicName);
        var rarity = LocalizationManager.Instance.Get(relic.thisStuffRarity.ToString());
        var outline = ColorUtility.ToHtmlStringRGB(RelicRarityOutline.ForRarity(relic.thisStuffRarity));
        // The text is built from the rarity name in its outline colour, then the relic
        // description, then bonus text that depends on how many copies are owned.
        var desc = $"<color=#{outline}><b>{rarity}</b></color>\n" + relic.GetDesc()
            + RelicBonusDescription.Build(
                relic,
                count,
                WeaponManager.instance ? WeaponManager.instance.weaponsList : null,
                RelicContext.Capture(),
                RelicManager.instance.GetModularRelic(relic));
        // The popup is re-shown only on the first display or when the text changes; HideDetail is
        // passed as the popup's close callback.
        if (animate || desc != lastRelicDetail)
        {
            detailPopup.Show(
                LocalizationManager.Instance.Get(relic.relicName),
                desc,
                relicDetailOwner.transform.position,
                animate,
                HideDetail);
            lastRelicDetail = desc;
        }

        // Unscaled time keeps the 0.2-second refresh running while time is scaled or paused.
        nextDetailRefresh = Time.unscaledTime + 0.2f;
    }

    public void ClearMonsterLifeSliders()
    {
        // Without includeInactive, this finds only sliders on active objects.
        var list = GetComponentsInChildren<MonsterLifeSlider>();
        foreach (var t in list)
        {
            if (t)
            {
                Destroy(t.gameObject);
            }
        }
    }

    public void HideMonsterLifeSliders()
    {
        monsterSlidersRoot.gameObject.SetActive(false);
    }

    public void ShowMonsterLifeSliders()
    {
        monsterSlidersRoot.gameObject.SetActive(true);
    }

    public CoinFlyEffect SpawnCoinFlyEffect(Vector2 pos)
    {
        // Returns null when the pool has nothing to give; otherwise it activates the effect and
        // places it at `pos`.
        var coinFlyEffect = CoinFlyEffect.NewCoinFlyEffect();
        if (coinFlyEffect)
        {
            coinFlyEffect.gameObject.SetActive(true);
            coinFlyEffect.transform.position = pos;
            return coinFlyEffect;
        }
        return null;
    }
}
