/*
 * One selectable mining device card. Given a device asset, it shows the localized name, the
 * description stored under the device key plus "Desc", and the icon fitted to 200. A click hands
 * the card to the choose panel singleton, which must already have run its Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class MiningDeviceChooseContainer : ContainerBase
{
    public MiningDeviceDataSO miningDeviceDataSO;
    public Text titleText;
    public Text descText;
    public Image iconImage;

    public void SetMiningDeviceDataSO(MiningDeviceDataSO _miningDeviceDataSO)
    {
        miningDeviceDataSO = _miningDeviceDataSO;
        ShowContainer();
    }

    private void ShowContainer()
    {
        titleText.text = LocalizationManager.Instance.Get(miningDeviceDataSO.deviceKey);
        descText.text = LocalizationManager.Instance.Get(miningDeviceDataSO.deviceKey + "Desc");
        iconImage.sprite = miningDeviceDataSO.deviceIcon;
        GameEngine.FixImageWithSize(iconImage, 200f);
    }

    public override void OnClickDown()
    {
        MiningDeviceChoosePanel.instance.ChooseContainer(this);
    }


}
