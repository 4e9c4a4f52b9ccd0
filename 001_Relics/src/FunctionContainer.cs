/*
 * Shows a function slot as locked or unlocked, depending on whether the current save's unlocked
 * list holds this function asset's name or debug unlock-all is set. A locked slot turns black,
 * disables its button, hides icon and text and shows a question-mark overlay, and its clicks do
 * not reach the base handler.
 */
using UnityEngine;
using UnityEngine.UI;

public class FunctionContainer : ContainerBase
{
    public FunctionDataSO functionDataSO;
    public bool unlocked;
    private Image containerImage;
    private Button button;
    public Image iconImage;
    public Text contentText;
    public Image questionMarkEffectImage;
    private void Start()
    {
        ShowContainer();
    }
    public override void OnEnable()
    {
        base.OnEnable();
        // Components are fetched here because ShowContainer needs them, and it runs before Start.
        containerImage = GetComponent<Image>();
        button = GetComponent<Button>();
        ShowContainer();
    }
    public void ShowContainer()
    {
        // Until the managers and a save file exist, the slot keeps its previous look.
        if (GameManager.instance == null)
        {
            return;
        }
        if (GameFileManager.instance == null)
        {
            return;
        }
        if (GameFileManager.instance.currentGameFile == null)
        {
            return;
        }
        unlocked = GameFileManager.instance.currentGameFile.unlockedFunctionList.Contains(functionDataSO.name);
        if (DebugManager.instance.allUnlocked)
        {
            unlocked = true;
        }
        if(questionMarkEffectImage == null)
        {
            // The overlay is loaded from Resources only once and then reused.
            questionMarkEffectImage = Instantiate(Resources.Load<Image>($"prefab/ui/stuff/questionMarkEffectImage"), transform);
            questionMarkEffectImage.transform.localPosition = Vector3.zero;
        }
        iconImage.enabled = unlocked;
        contentText.enabled = unlocked;
        // The overlay ignores raycasts so it never blocks input to the slot.
        questionMarkEffectImage.raycastTarget = false;
        if (unlocked)
        {
            containerImage.color = Color.white;
            button.enabled = true;
            iconImage.color = Color.white;
            contentText.color = Color.white;
            questionMarkEffectImage.gameObject.SetActive(false);
        }
        else
        {
            containerImage.color = Color.black;
            button.enabled = false;
            questionMarkEffectImage.gameObject.SetActive(true);
        }
    }
    public override void OnClickEnter()
    {
        if (unlocked)
        {
            base.OnClickEnter();
        }
    }
}
