/*
 * Shows the black market, which has one trade row for each OreTradeDataSO asset in Resources and a
 * money panel. Each row clones a template row from the scene and shows the ore given up on the
 * left and the ore received on the right. At Start each row finds its buttons through their
 * persistent onClick bindings, lays out and restyles the once, ten-times and all buttons, and
 * hides the hundred- and thousand-times buttons. A trade multiplies both sides by a count, checks
 * the cost against MoneyManager, and then adds and spends in one step.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using System.Collections.Generic;

public class BlackMarketPanel : PanelBase
{
    public BlackMarketTradeContainer tradeContainerPrefab;
    public List<BlackMarketTradeContainer> containerList;
    public Image moneyPanelRootImage;
    public MoneyPanel moneyPanel;




    /// <summary>
    /// Instantiates the panel prefab under the title canvas.
    /// </summary>
    public static BlackMarketPanel NewBlackMarketPanel()
    {
        return Instantiate(Resources.Load<BlackMarketPanel>("prefab/ui/blackMarketPanel"), TitleCanvas.instance.transform);
    }

    public override void CloseButtonClick()
    {
        TitleCanvas.instance.BackButtonClick();
    }

    void Start()
    {
        SpawnContainers();
        moneyPanel = MoneyPanel.NewMoneyPanel();
        // Setting `parent` keeps the world transform, so the local position and scale are reset
        // afterwards to sit centred at unit scale.
        moneyPanel.transform.parent = moneyPanelRootImage.transform;
        moneyPanel.transform.localPosition = Vector3.zero;
        moneyPanel.transform.localScale = Vector3.one;
    }

    public void SpawnContainers()
    {
        // Destroys the rows from any earlier spawn. The template itself is not in the list and
        // survives.
        foreach (var i in containerList)
        {
            if (i)
                Destroy(i.gameObject);
        }
        containerList = new List<BlackMarketTradeContainer>();
        foreach (var i in Resources.LoadAll<OreTradeDataSO>("OreTradeDataSOs"))
        {
            // Clones go under the template's parent so they join the same layout. The template is
            // hidden after the first spawn, so each clone is activated explicitly.
            var container = Instantiate(tradeContainerPrefab, tradeContainerPrefab.transform.parent);
            container.gameObject.SetActive(true);
            container.transform.localScale = Vector3.one;
            container.SetOreTradeDataSO(i);
            containerList.Add(container);
        }
        // Hides the template so that only the real trade rows show.
        tradeContainerPrefab.gameObject.SetActive(false);
    }
}

public class BlackMarketTradeContainer : MonoBehaviour
{
    public OreTradeDataSO oreTradeDataSO;
    public OreWithCountContainer getOreWithCountContainer, needOreWithCountContainer;
    public Image tradeIconImage;
    public bool moneyEnough;

    void Start()
    {
        ConfigureTradeButtons();
    }

    void ConfigureTradeButtons()
    {
        // Includes inactive buttons, so hidden ones are also sorted and restyled.
        foreach (Button button in GetComponentsInChildren<Button>(true))
        {
            string key = null;
            int slot = -1;
            bool skip = false;
            for (int i = 0; i < button.onClick.GetPersistentEventCount(); i++)
            {
                // Only persistent listeners aimed at this container decide a button's role. Other
                // bindings are ignored.
                if (button.onClick.GetPersistentTarget(i) != this) continue;
                switch (button.onClick.GetPersistentMethodName(i))
                {
                    case "TradeButtonClick":
                        // Slots 0, 1 and 2 become x positions 95, 320 and 545 below. The key feeds
                        // LocalizeText.
                        key = "blackMarketTradeOnce"; slot = 0; break;
                    case "TradeTenTimesButtonClick":
                        key = "tradeTenTimes"; slot = 1; break;
                    case "TradeAllButtonClick":
                        key = "blackMarketTradeAll"; slot = 2; break;
                    case "TradeHundardsTimesButtonClick":
                    case "TradeThousandsTimesButtonClick":
                        skip = true; break;
                }
            }
            // The hundred- and thousand-times buttons are hidden.
            if (skip) { button.gameObject.SetActive(false); continue; }
            // Buttons with no recognised binding keep their original look.
            if (slot < 0) continue;

            var rect = (RectTransform)button.transform;
            rect.pivot = new Vector2(.5f, .5f);
            rect.anchorMin = rect.anchorMax = new Vector2(.5f, .5f);
            rect.anchoredPosition = new Vector2(95 + slot * 225, 0);
            rect.sizeDelta = new Vector2(210, 72);
            rect.localScale = Vector3.one;
            var background = button.GetComponent<Image>();
            if (background != null)
            {
                // Drops any sprite so the flat theme fill shows.
                background.sprite = null;
                background.overrideSprite = null;
                background.type = Image.Type.Simple;
                background.color = ReportUITheme.ButtonFill;
                button.targetGraphic = background;
            }
            button.transition = Selectable.Transition.ColorTint;
            var colors = button.colors;
            colors.normalColor = Color.white;
            colors.highlightedColor = new Color(1.25f, 1.25f, 1.25f);
            colors.pressedColor = new Color(.75f, .85f, .9f);
            colors.selectedColor = new Color(1.12f, 1.22f, 1.25f);
            colors.disabledColor = new Color(.5f, .58f, .63f, .7f);
            colors.fadeDuration = .12f;
            button.colors = colors;
            // Adds feedback only once, even if this runs on a button that already has it.
            if (!button.GetComponent<ReportButtonFeedback>())
                button.gameObject.AddComponent<ReportButtonFeedback>();

            var label = button.GetComponentInChildren<Text>(true);
            if (label != null)
            {
                label.alignment = TextAnchor.MiddleCenter;
                label.color = ReportUITheme.Ink;
                label.resizeTextForBestFit = true;
                label.resizeTextMinSize = 16; label.resizeTextMaxSize = 28;
                label.horizontalOverflow = HorizontalWrapMode.Wrap;
                RectTransform text = label.rectTransform;
                text.anchorMin = Vector2.zero; text.anchorMax = Vector2.one;
                text.offsetMin = new Vector2(10, 6); text.offsetMax = new Vector2(-10, -6);
                var translate = label.GetComponent<LocalizeText>();
                // Reuses an existing LocalizeText, or adds one, then switches it to the slot's
                // key.
                if (!translate) translate = label.gameObject.AddComponent<LocalizeText>();
                translate.SetKey(key);
            }
        }
    }

    public void SpawnContainers()
    {

        // Creates two new containers on each call: the received ore 200 px right of the trade icon
        // and the cost 200 px left of it.
        getOreWithCountContainer = OreWithCountContainer.NewOreWithCountContainer();
        getOreWithCountContainer.transform.parent = transform;
        getOreWithCountContainer.transform.localPosition = tradeIconImage.transform.localPosition + new Vector3(200, 0, 0);
        getOreWithCountContainer.SetOreWithCount(oreTradeDataSO.getOreWithCount);

        needOreWithCountContainer = OreWithCountContainer.NewOreWithCountContainer();
        needOreWithCountContainer.transform.parent = transform;
        needOreWithCountContainer.transform.localPosition = tradeIconImage.transform.localPosition + new Vector3(-200, 0, 0);
        needOreWithCountContainer.SetOreWithCount(oreTradeDataSO.needOreWithCount);

    }
    /// <summary>
    /// Storing the data and then spawning the containers is the order the trade methods need, since
    /// they read both containers.
    /// </summary>
    public void SetOreTradeDataSO(OreTradeDataSO _oreTradeDataSO)
    {
        oreTradeDataSO = _oreTradeDataSO;
        SpawnContainers();
    }




    public void TradeButtonClick()
    {
        TradeButtonClick(1);

    }

    public void TradeButtonClick(int tradeTime)
    {
        int count = 0;
        // A count of zero or below, which Trade All produces when the ore cannot cover one trade,
        // shows the failure text.
        if (tradeTime <= 0)
        {
            moneyEnough = false;
            EventTextEffect.NewEventTextEffect().ShowText(LocalizationManager.Instance.Get("blackMarketTradeFailed"));
            return;
        }
        // Both sides scale with the count. For example, a cost of 5 red for 1 yellow, traded 10
        // times, needs 50 red and gives 10 yellow.
        OreWithCount need = new OreWithCount()
        {
            oreDataSO = needOreWithCountContainer.oreWithCount.oreDataSO,
            oreCount = needOreWithCountContainer.oreWithCount.oreCount * tradeTime
        };
        OreWithCount get = new OreWithCount()
        {
            oreDataSO = getOreWithCountContainer.oreWithCount.oreDataSO,
            oreCount = getOreWithCountContainer.oreWithCount.oreCount * tradeTime
        };


        // Nothing changes unless the whole multiplied cost is in stock. There is no partial trade.
        moneyEnough = MoneyManager.instance.EnoughOreInLibrary(need);
        if (moneyEnough)
        {
            // Adds the received ore, then spends the cost, only after the stock check has passed.
            MoneyManager.instance.AddOre(get);
            MoneyManager.instance.SpentOre(need);
            count += get.oreCount;
        }


        // `count` stays 0 unless the trade ran, so it alone picks the success or failure text. The
        // success text shows the total ore received.
        if (count > 0)
        {
            EventTextEffect.NewEventTextEffect().ShowText(LocalizationManager.Instance.Get("blackMarketTradeSuccess", count, LocalizationManager.Instance.Get(getOreWithCountContainer.oreWithCount.oreDataSO.oreName)));
        }
        else
        {
            EventTextEffect.NewEventTextEffect().ShowText(LocalizationManager.Instance.Get("blackMarketTradeFailed"));
        }
    }

    public void TradeTenTimesButtonClick()
    {
        TradeButtonClick(10);

    }
    public void TradeHundardsTimesButtonClick()
    {
        TradeButtonClick(100);

    }
    public void TradeThousandsTimesButtonClick()
    {
        TradeButtonClick(1000);

    }
    public void TradeAllButtonClick()
    {
        // Integer division gives whole trades only. For example, 47 owned at a cost of 5 per trade
        // gives 9 trades.
        int time = MoneyManager.instance.GetOreCount(needOreWithCountContainer.oreWithCount.oreDataSO) / needOreWithCountContainer.oreWithCount.oreCount;
        TradeButtonClick(time);
    }
}
