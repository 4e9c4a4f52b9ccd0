using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A selectable card for one mining device. Clicking it passes the choice to the panel singleton.
/// </summary>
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
        // Shows deviceNameCH whatever the current language is; the description is not localized
        // here either.
        titleText.text = miningDeviceDataSO.deviceNameCH;
        descText.text = miningDeviceDataSO.deviceDesc;
        iconImage.sprite = miningDeviceDataSO.deviceIcon;
        GameEngine.FixImageWithSize(iconImage, 200f);
    }

    public override void OnClickDown()
    {
        MiningDeviceChoosePanel.instance.ChooseContainer(this);
    }


}
