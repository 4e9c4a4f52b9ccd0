/*
 * Draws one relic slot (icon, count, rarity frame, level and description) and reacts to hover,
 * upgrade and ban clicks. Data arrives through SetRelicDataAndCount or SetRelicWithCount, and both
 * call ShowContainer; OnEnable calls it again whenever a relic is set. thisContainerType picks the
 * behaviour: the in-battle panel gets a rarity outline, a trigger wobble and an arrival pulse, the
 * reward panel gets a hover highlight, and the library panel gets ban toggling stored in the
 * current game file. Hovering during play hands the container to EffectCanvas to show details, and
 * exit or disable hides them again.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using DG.Tweening;


public class RelicDisplayContainer : ContainerBase
{
    public RelicDataSO currentRelicDataSO;
    public int count;
    public Image iconImage;
    public Text countText;
    public Text contentText;
    public float iconSize = 80;
    public Image containerImage;
    RelicRarityOutline rarityOutline;
    Sequence arrivalSequence;
    Sequence triggerSequence;
    /// <summary>
    /// Icon rotation captured before a wobble and restored when a wobble is cut short.
    /// </summary>
    Quaternion triggerRestRotation;
    /// <summary>
    /// Unscaled time before which further trigger wobbles are ignored.
    /// </summary>
    float nextTriggerFeedback;


    public bool unlocked = true;

    public enum ContainerType
    {
        Library, CommanderLevelUpRewardPanel, LevelStatisticsPanel, UpgradeRelicPanel, InBattleRelicDisplayPanel
    }

    public ContainerType thisContainerType;
    public Slider levelSlider;
    public Text levelText;
    public RelicWithCount relicWithCount;
    public enum LevelDataType
    {
        Contrast, Current, Next
    }

    public Text upgradeButtonText;
    public Text rarityText;

    public LevelDataType currentLevelDataType;

    public Button upgradeButton;
    public bool banRelic;
    public Image banRelicMarkEffect;
    public Button banRelicButton;

    /// <summary>
    /// Throttled to one wobble per 0.4 s: calls at 1.0 and 1.2 play once, and a call at 1.4 plays
    /// again.
    /// </summary>
    public void PlayTriggerFeedback()
    {
        if (!isActiveAndEnabled || !iconImage || thisContainerType != ContainerType.InBattleRelicDisplayPanel
                || Time.unscaledTime < nextTriggerFeedback) return;
        nextTriggerFeedback = Time.unscaledTime + 0.4f;
        // Stopping first puts back the saved rest rotation, so a half-finished wobble is not
        // captured as the new rest angle.
        StopTriggerFeedback();
        triggerRestRotation = iconImage.transform.localRotation;
        var mark = iconImage.transform;
        Vector3 rest = triggerRestRotation.eulerAngles;
        // Swings the icon about z by -13, +11, -7 and +4 degrees, then settles back, over about
        // 0.26 s in total.
        triggerSequence = DOTween.Sequence().SetUpdate(true).SetLink(gameObject)
            .Append(mark.DOLocalRotate(rest + new Vector3(0f, 0f, -13f), 0.045f))
            .Append(mark.DOLocalRotate(rest + new Vector3(0f, 0f, 11f), 0.06f))
            .Append(mark.DOLocalRotate(rest + new Vector3(0f, 0f, -7f), 0.055f))
            .Append(mark.DOLocalRotate(rest + new Vector3(0f, 0f, 4f), 0.045f))
            .Append(mark.DOLocalRotate(rest, 0.055f));
    }

    void StopTriggerFeedback()
    {
        if (triggerSequence == null) return;
        triggerSequence.Kill();
        triggerSequence = null;
        if (iconImage) iconImage.transform.localRotation = triggerRestRotation;
    }

    /// <summary>
    /// Arrival pulse only for the in-battle panel: the outline starts 80% toward white, jumps to
    /// 1.24 scale, then springs back to 1 while fading to the rarity colour.
    /// </summary>
    public void PlayArrivalFeedback()
    {
        StopTriggerFeedback();
        if (thisContainerType != ContainerType.InBattleRelicDisplayPanel) return;
        RefreshRarityOutline();
        if (!rarityOutline) return;
        arrivalSequence?.Kill();
        Color rarityColor = RelicRarityOutline.ForRarity(currentRelicDataSO.thisStuffRarity);
        rarityOutline.transform.localScale = Vector3.one;
        rarityOutline.color = Color.Lerp(rarityColor, Color.white, 0.8f);
        arrivalSequence = DOTween.Sequence().SetUpdate(true).SetLink(gameObject)
            .Append(rarityOutline.transform.DOScale(1.24f, 0.08f).SetEase(Ease.OutCubic))
            .Append(rarityOutline.transform.DOScale(1f, 0.23f).SetEase(Ease.OutBack))
            .Join(rarityOutline.DOColor(rarityColor, 0.23f));
        if (iconImage)
        {
            // Killing tweens and resetting the scale to 1 first stops repeated punches from
            // stacking into a permanently enlarged icon.
            iconImage.transform.DOKill();
            iconImage.transform.localScale = Vector3.one;
            iconImage.transform.DOPunchScale(Vector3.one * 0.24f, 0.3f, 5, 0.6f).SetUpdate(true).SetLink(gameObject);
        }
    }

    /// <summary>
    /// The outline is created lazily once and reused. It is recoloured on each refresh and hidden
    /// for other container types or when there is no relic.
    /// </summary>
    void RefreshRarityOutline()
    {
        if (thisContainerType != ContainerType.InBattleRelicDisplayPanel || !currentRelicDataSO)
        {
            if (rarityOutline) rarityOutline.gameObject.SetActive(false);
            return;
        }
        var color = RelicRarityOutline.ForRarity(currentRelicDataSO.thisStuffRarity);
        if (!rarityOutline) rarityOutline = RelicRarityOutline.Create(transform, color);
        rarityOutline.gameObject.SetActive(true);
        rarityOutline.color = color;
    }

    public void SetRelicDataAndCount(RelicDataSO relicDataSO, int _count)
    {
        this.currentRelicDataSO = relicDataSO;
        // Builds a fresh pair so relicWithCount and currentRelicDataSO name the same relic;
        // ShowContainer reads the icon from one and everything else from the other.
        this.relicWithCount = new RelicWithCount()
        {
            relicDataSO = relicDataSO,
            relicDataSOCount = _count
        };
        ShowContainer();
    }

    public void SetRelicWithCount(RelicWithCount _relicWithCount)
    {
        this.relicWithCount = _relicWithCount;
        this.currentRelicDataSO = relicWithCount.relicDataSO;
        ShowContainer();
    }

    public override void OnEnable()
    {
        base.OnEnable();
        if (currentRelicDataSO)
            ShowContainer();
    }

    public void ShowContainer()
    {
        // The count label appears only for counts above 1, so a single relic shows just its icon.
        if (relicWithCount.relicDataSO)
        {
            iconImage.sprite = relicWithCount.relicDataSO.relicIcon;
            if (countText)
            {
                countText.text = relicWithCount.relicDataSOCount.ToString();
                countText.gameObject.SetActive(relicWithCount.relicDataSOCount > 1);
            }
        }

        GameEngine.FixImageWithSize(iconImage, iconSize);

        RefreshRarityOutline();

        // Unlock, level and description refresh only on the title screen, at game end or in the commander
        // reward panel. In other states contentText is not written here.
        if (GameManager.instance.thisGameState == GameManager.GameState.Title || GameManager.instance.thisGamePlayingState != GameManager.GamePlayingState.Playing || thisContainerType == ContainerType.CommanderLevelUpRewardPanel)
        {
            // Unlock starts as true and becomes false when the relic name is missing from the
            // save's unlocked list; the debug all-unlocked flag and the reward panel then force it
            // back to true.
            unlocked = true;
            iconImage.color = Color.white;
            if (!GameFileManager.instance.currentGameFile.unlockedRelicList.Contains(currentRelicDataSO.name))
            {
                unlocked = false;
            }

            if (DebugManager.instance.allUnlocked)
            {
                unlocked = true;
            }

            if (thisContainerType == ContainerType.CommanderLevelUpRewardPanel)
            {
                unlocked = true;
            }

            if (unlocked)
            {
                if (contentText)
                    contentText.text = GetDesc();
            }
            else
            {
                // Locked relics show a placeholder in place of the description and a black
                // silhouette in place of the icon.
                if (contentText)
                    contentText.text = "?????\n?????";
                iconImage.color = Color.black;
            }

            if (unlocked)
            {
                if (levelSlider && levelText)
                {
                    RelicLevelData relicLevelData = RelicManager.instance.GetRelicLevelData(currentRelicDataSO.relicName);
                    if (relicLevelData != null)
                    {
                        levelSlider.maxValue = relicLevelData.relicExperienceUpgradeNeedValue;
                        levelSlider.value = relicLevelData.relicExperiencePoint;
                        levelText.text = "lv " + relicLevelData.relicLevel.ToString();
                    }
                    else
                    {
                        // With no level record, the slider shows 0 of 3 and the text reads lv 0.
                        levelSlider.maxValue = 3;
                        levelSlider.value = 0;
                        levelText.text = "lv 0";
                    }

                    levelSlider.gameObject.SetActive(true);
                    levelText.gameObject.SetActive(true);
                }


                if (upgradeButtonText)
                {
                    upgradeButtonText.text = LocalizationManager.Instance.Get("upgrade")+"(lv " + currentRelicDataSO.GetRelicLevel().ToString() + "/" + currentRelicDataSO.GetMaxLevelString() + ")";
                }
            }
            else
            {
                if (levelSlider)
                    levelSlider.gameObject.SetActive(false);
                if (levelText)
                    levelText.gameObject.SetActive(false);
            }




            // Both level widgets are hidden again here; only the level text comes back, and only
            // for the Current or Next data types.
            if (levelSlider)
                levelSlider.gameObject.SetActive(false);
            if (levelText)
                levelText.gameObject.SetActive(false);

            if (levelText)
            {
                switch (currentLevelDataType)
                {
                    case LevelDataType.Current:
                        levelText.text = "LV " + currentRelicDataSO.GetRelicLevel().ToString();
                        levelText.gameObject.SetActive(true);
                        break;
                    case LevelDataType.Next:
                        levelText.text = "LV " + (currentRelicDataSO.GetRelicLevel() + 1).ToString();
                        levelText.gameObject.SetActive(true);
                        break;

                    case LevelDataType.Contrast:
                        break;
                }

                // At or above maxLevel the text gains a (MAX) suffix; it is still shown only if
                // Current or Next turned it on above.
                if (currentRelicDataSO.GetRelicLevel() >= currentRelicDataSO.maxLevel)
                {
                    levelText.text = "LV" + currentRelicDataSO.GetRelicLevel().ToString() + "(MAX)";
                }
            }

            if (upgradeButton)
            {
                // The upgrade button appears only for unlocked relics that have at least one
                // level.
                upgradeButton.gameObject.SetActive(unlocked && currentRelicDataSO.maxLevel > 0);
            }
        }

        // Except in the statistics panel, the frame sprite follows the relic's rarity; if no frame
        // image is assigned, the Image on this object is used.
        if (thisContainerType != ContainerType.LevelStatisticsPanel)
        {
            if (containerImage == null)
            {
                containerImage = GetComponent<Image>();
            }

            containerImage.sprite = SpriteManager.instance.GetRaritySprite(currentRelicDataSO.thisStuffRarity);
            if (rarityText)
            {
                rarityText.text = GameEngine.GetStringWithRarity(currentRelicDataSO.thisStuffRarity);
            }
        }

        // Ban state is re-read from the save on every refresh, not kept from earlier clicks.
        banRelic = GameFileManager.instance.currentGameFile.banRelicList.Contains(currentRelicDataSO.name);

        if (thisContainerType == ContainerType.Library)//图鉴装置Panel
        {
            if (unlocked)
            {
                // A banned relic is drawn at 25% alpha, with the ban mark shown, a gray frame and
                // a black ban button; locked relics get no ban button.
                if (banRelic)
                {
                    iconImage.color = new Color(1f, 1f, 1f, 0.25f);
                    contentText.color = new Color(1f, 1f, 1f, 0.25f);
                    banRelicMarkEffect.gameObject.SetActive(true);
                    containerImage.color = Color.gray;
                    banRelicButton.GetComponent<Image>().color = Color.black;
                }
                else
                {
                    iconImage.color = new Color(1f, 1f, 1f, 1f);
                    contentText.color = new Color(1f, 1f, 1f, 1f);
                    banRelicMarkEffect.gameObject.SetActive(false);
                    containerImage.color = Color.white;
                    banRelicButton.GetComponent<Image>().color = Color.white;
                }
                banRelicButton.gameObject.SetActive(true);
            }
            else
            {
                banRelicButton.gameObject.SetActive(false);
            }
        }
    }

    public override void OnClickEnter()
    {
        // Reward-panel cards only toggle the hover highlight, and skip it when a
        // RelicSelectionFeedback component is present.
        if (thisContainerType == ContainerType.CommanderLevelUpRewardPanel)
        {
            if (!GetComponent<RelicSelectionFeedback>() && currentRelicDataSO)
                ChoiceCardHover.Set(this, true, RelicRarityOutline.ForRarity(currentRelicDataSO.thisStuffRarity));
            return;
        }

        // Outside active play, hovering a locked relic does nothing.
        if (GameManager.instance.thisGamePlayingState != GameManager.GamePlayingState.Playing)
        {
            if (!unlocked)
            {
                return;
            }
        }
        base.OnClickEnter();

        Vector2 targetPosition;
        targetPosition = transform.position;

            
        if (GameManager.instance.thisGamePlayingState != GameManager.GamePlayingState.Playing)
        {
            targetPosition+=new Vector2(-150, 250);
        }
        else
        {
            // Details appear only during active play, by passing this container to EffectCanvas.
            EffectCanvas.instance.ShowRelicDetail(this);
        }

    }

    public override void OnClickExit()
    {
        if (thisContainerType == ContainerType.CommanderLevelUpRewardPanel)
        {
            if (!GetComponent<RelicSelectionFeedback>() && currentRelicDataSO)
                ChoiceCardHover.Set(this, false, RelicRarityOutline.ForRarity(currentRelicDataSO.thisStuffRarity));
            return;
        }

        base.OnClickExit();
        if (EffectCanvas.instance)
            EffectCanvas.instance.HideRelicDetail(this);
    }

    void OnDisable()
    {
        StopTriggerFeedback();
        arrivalSequence?.Kill();
        // Hides details when the slot is disabled, so the popup does not stay up after the slot
        // goes away.
        if (EffectCanvas.instance)
            EffectCanvas.instance.HideRelicDetail(this);
    }

    public void UpgradeButtonClick()
    {
        UpgradeRelicPanel.NewUpgradeRelicPanel().SetRelicDataSO(currentRelicDataSO);
    }

    /// <summary>
    /// Contrast keeps the base description; Current and Next use the level-specific texts.
    /// </summary>
    string GetDesc()
    {
        string text = currentRelicDataSO.GetDesc();

        switch (currentLevelDataType)
        {
            case LevelDataType.Current:
                text = currentRelicDataSO.GetDescWithCurrentLevel();
                break;
            case LevelDataType.Next:
                text = currentRelicDataSO.GetDescWithNextLevel();
                break;

            case LevelDataType.Contrast:
                break;
        }

        return text;
    }

    public void BanRelicButtonClick()
    {
        // Banning needs a free slot as reported by LibraryPanel; without one, a localized message
        // shows and nothing changes. Unbanning is always allowed.
        if (banRelic == false)
        {
            if (LibraryPanel.instance.HasBanRelicCount() == false)
            {
                EventTextEffect.NewEventTextEffect().ShowText(LocalizationManager.Instance.Get("notEnoughRelicBanSlots"));
                return;
            }

            banRelic = true;
            GameFileManager.instance.TryBanRelic(currentRelicDataSO.name);
        }
        else
        {
            banRelic = false;
            GameFileManager.instance.TryCancelBanRelic(currentRelicDataSO.name);
        }

        // After the save is updated, this slot and the library panel are both refreshed so they
        // show the new ban state.
        ShowContainer();
        LibraryPanel.instance.ShowPanel();
    }
}
