/*
 * Shows one base choice card from a BaseDataSO and colours it by unlock state and selection.
 * Unlock state comes from the current game file's unlockedBaseList, and selection from its
 * currentChooseBaseIndex. Clicks on unlocked cards pass the card on to
 * LabPanel.ChooseBaseContainer.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;

public class BaseChooseContainer : ContainerBase
{
    public BaseDataSO baseDataSO;
    public Image iconImage;
    public Text titleText;
    public Text descText;
    public bool unlocked;

    public void SetBaseDataSO(BaseDataSO _baseDataSO)
    {
        baseDataSO = _baseDataSO;
        // Unlock state is matched on the asset's name, not on its baseIndex.
        unlocked=GameFileManager.instance.currentGameFile.unlockedBaseList.Contains(baseDataSO.name);
        this.ShowContainer();
    }

    public void ShowContainer()
    {
        if(baseDataSO == null) return;

        iconImage.sprite = baseDataSO.baseIcon;
        titleText.text = baseDataSO.baseNameCH;
        descText.text = baseDataSO.baseDesc;
        iconImage.GetComponent<RectTransform>().sizeDelta=new Vector2(250,250);
        var image=GetComponent<Image>();

        // There are three tints: the selected unlocked base is white, other unlocked bases are
        // gray, and locked bases are black with their title and description masked.
        if(unlocked)
        {
            if(baseDataSO.baseIndex==GameFileManager.instance.currentGameFile.currentChooseBaseIndex)
            {
                iconImage.color=Color.white;
                image.color= Color.white;
            }
            else
            {
                iconImage.color= Color.gray;
                image.color= Color.gray;
            }
        }
        else
        {
            iconImage.color=Color.black;
            image.color= Color.black;
            titleText.text = "未解锁";
            descText.text = "???";
        }
    }

    void Start()
    {
        // Redraws after 0.2 s; until SetBaseDataSO assigns data, ShowContainer returns early at
        // the null check.
        Invoke(nameof(ShowContainer),0.2f);
    }

    public override void OnClickDown()
    {
        // Locked cards ignore clicks entirely, including the base class handling.
        if(!unlocked) return;
        base.OnClickDown();
        LabPanel.instance.ChooseBaseContainer(this);
    }
}
