public class UpgradeButton : ContainerBase
{

    public override void OnClickEnter()
    {
        // The button is set to the hover size right away, with no tween.
        base.transform.localScale = UnityEngine.Vector3.one * enterSize;
    }

    public override void OnClickDown()
    {
        AudioManager.instance.PlayClip("switch10");
    }

}
