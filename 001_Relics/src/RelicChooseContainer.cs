/*
 * Fills one relic offer card from a RelicDataSO and forwards its pointer events. SetRelicDataSO
 * stores the relic and calls ShowContainer, which sets the icon, text, level bar and rarity frame.
 * It also adds "new" badges, reading the unlocked and never-used lists of the current game file. A
 * click hands the card to RelicChoosePanel and to DebugAddRelicPanel, whichever is assigned.
 * Hovering shows or hides AffectedWeaponsPanel.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class RelicChooseContainer : ContainerBase {
    public RelicDataSO currentRelicDataSO;
    public Image iconImage;
    public Text nameText;
    public Text descText;
    public float iconSize = 200;
    public DebugAddRelicPanel debugAddRelicPanel;
    public Slider relicLevelSlider;
    public Text relicLevelText;
    public bool neverUsed;
    public RelicChoosePanel rootRelicChoosePanel;
    public Image containerImage;
    public Text rarityText;

    public RelicChooseContainer() {}

    private bool selected;

    public void SetRelicDataSO(RelicDataSO _relicDataSO) {
        currentRelicDataSO = _relicDataSO;
        ShowContainer();
    }

    /// <summary>
    /// Reads currentRelicDataSO without a null check, so SetRelicDataSO must be given a relic.
    /// </summary>
    private void ShowContainer() {
        iconImage.sprite = currentRelicDataSO.relicIcon;
        if (nameText) nameText.text = LocalizationManager.Instance.Get(currentRelicDataSO.relicName);
        if (descText) descText.text = currentRelicDataSO.GetDesc();
        GameEngine.FixImageWithSize(iconImage, iconSize);
        // A relic missing from unlockedRelicList gets a "new" badge, except on the debug panel.
        if (!GameFileManager.instance.currentGameFile.unlockedRelicList.Contains(currentRelicDataSO.name)) {
            if (!debugAddRelicPanel) {
                RemindTextContainer remindTextContainer = RemindTextContainer.NewRemindTextContainer();
                remindTextContainer.transform.parent = transform;
                // Offsets the badge by 40% of the card's size, so a 300x400 card puts it at (120,
                // 160).
                remindTextContainer.transform.localPosition = GetComponent<RectTransform>().sizeDelta * 0.4f;
                remindTextContainer.transform.localScale = Vector3.one;
                remindTextContainer.ShowText(LocalizationManager.Instance.Get("new") + "！");
            }
        }

        if (relicLevelSlider && relicLevelText) {
            RelicLevelData relicLevelData = RelicManager.instance.GetRelicLevelData(currentRelicDataSO.relicName);
            if (relicLevelData != null) {
                relicLevelSlider.maxValue = relicLevelData.relicExperienceUpgradeNeedValue;
                // SetUpdate(true) makes the fill tween ignore Time.timeScale, so it still plays
                // while the game is paused.
                relicLevelSlider.DOValue(relicLevelData.relicExperiencePoint, 0.1f).SetUpdate(true);
                relicLevelText.text = "lv " + relicLevelData.relicLevel;
            } else {
                // A relic with no level data shows level 0 on an empty bar of three steps.
                relicLevelSlider.maxValue = 3;
                relicLevelSlider.value = 0;
                relicLevelText.text = "lv " + "0";
            }
        }

        // Kept in a field so OnClickDown can take the relic off the never-used list after it is
        // picked.
        neverUsed = GameFileManager.instance.currentGameFile.neverUsedRelicList.Contains(currentRelicDataSO.name);
        if (neverUsed && !debugAddRelicPanel) {

            Image newStuffEffect = Instantiate(Resources.Load<Image>("Prefab/ui/effect/newStuffEffect"), transform);
            newStuffEffect.transform.localPosition = iconImage.transform.localPosition + new Vector3(0, -120);
        }

        containerImage.sprite = SpriteManager.instance.GetRaritySprite(currentRelicDataSO.thisStuffRarity);
        if (rarityText) {
            rarityText.text = GameEngine.GetStringWithRarity(currentRelicDataSO.thisStuffRarity);
        }
    }

    public override void OnClickDown() {
        // Blocks a second click on this card, and clicks on any card once the panel has taken a
        // pick.
        if (selected || (rootRelicChoosePanel != null && rootRelicChoosePanel.SelectionMade)) return;
        selected = true;
        ChoiceCardHover.Clear(this);
        transform.DOKill();
        // Moves the card under the game canvas and to the top of the draw order. After this it is
        // no longer a child of its old parent, so it outlives the panel and its selection feedback
        // keeps playing.
        transform.parent = GameCanvas.instance.transform;
        transform.SetAsLastSibling();
        gameObject.AddComponent<RelicSelectionFeedback>().Play(iconImage, currentRelicDataSO, null);

        if (rootRelicChoosePanel) {
            rootRelicChoosePanel.ChooseContainer(this);
            AffectedWeaponsPanel.Instance().Hide();
        }

        if (debugAddRelicPanel) {
            debugAddRelicPanel.ChooseContainer(this);
        }

        if (AudioManager.instance) {
            AudioManager.instance.PlayClip("upgrade");
        }

        // The never-used flag is cleared and saved only when the relic is picked, not when it is
        // merely shown.
        if (neverUsed) {
            GameFileManager.instance.currentGameFile.neverUsedRelicList.Remove(currentRelicDataSO.name);
            GameFileManager.instance.SaveGameFile();
        }
    }

    public override void OnClickEnter() {
        if (selected) return;
        ChoiceCardHover.Set(this, true, RelicRarityOutline.ForRarity(currentRelicDataSO.thisStuffRarity));
        // Without the debug panel, the weapons panel opens only for a relic that affects some
        // bullet types or all weapons, or that has synergy partners.
        if (debugAddRelicPanel == null && currentRelicDataSO.affectedBulletTypeList.Count == 0 && currentRelicDataSO.affectAllWeapon == false && !Outpost4.Relics.RelicSynergy.HasRelicPartners(currentRelicDataSO)) return;
        AffectedWeaponsPanel.Instance().SetRelicChooseContainer(this);
    }

    /// <summary>
    /// The selected card skips this, so its hover state and the weapons panel are left alone after
    /// a click.
    /// </summary>
    public override void OnClickExit() {
        if (selected) return;
        ChoiceCardHover.Set(this, false, RelicRarityOutline.ForRarity(currentRelicDataSO.thisStuffRarity));
        AffectedWeaponsPanel.Instance().Hide();
    }
}
