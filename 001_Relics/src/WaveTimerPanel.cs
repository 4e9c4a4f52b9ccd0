/*
 * Restyles a scene-placed wave timer at Start. It hides the plain backing image, shrinks the panel
 * to 80% and pins it top-centre. It puts the wave label over the slider and adds a button that
 * opens the latest wave report. Update then shows that button only while a report exists outside
 * the title screen, and enables it only when unpaused with no report modal open. `UpdateSlider`
 * and `UpdateWaveIndex` are plain setters reached through the static `instance`.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WaveTimerPanel : MonoBehaviour
{
    public static WaveTimerPanel instance;
    public Text waveIndexText;
    public Slider waveTimerSlider;
    private Button detailsButton;

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        PolishedHudBar.Apply(waveTimerSlider, waveIndexText, false);
        var plainPlate = GetComponent<Image>();
        if (plainPlate) plainPlate.enabled = false;

        var parent = transform as RectTransform;
        if (!parent) return;
        // Vector from the pivot to the top-centre point in local units: with a 500×100 rect and a
        // centred pivot, it is (0, 50).
        Vector3 pivotOffset = new Vector3(
            parent.rect.width * (0.5f - parent.pivot.x),
            parent.rect.height * (1f - parent.pivot.y),
            0f);
        // Shifting by 20% of that vector, after rotation and scale, keeps the top-centre point in
        // place while scale drops to 0.8; in the example the move is 10 units up.
        parent.localPosition += parent.localRotation *
            Vector3.Scale(parent.localScale, pivotOffset * 0.2f);
        parent.localScale *= 0.8f;
        // The panel is re-anchored to the parent's top-centre and placed 58 units below that edge.
        parent.anchorMin = parent.anchorMax = new Vector2(0.5f, 1f);
        parent.anchoredPosition = new Vector2(0f, -58f);

        var sliderRect = (RectTransform)waveTimerSlider.transform;
        // Passing false keeps local values, so the anchors and sizes below are in the panel's own
        // space.
        sliderRect.SetParent(parent, false);
        sliderRect.anchorMin = sliderRect.anchorMax = new Vector2(0.5f, 0.5f);
        sliderRect.pivot = new Vector2(0.5f, 0.5f);
        sliderRect.anchoredPosition = new Vector2(0f, -15f);
        sliderRect.sizeDelta = new Vector2(400f, 18f);

        var textRect = waveIndexText.rectTransform;
        textRect.SetParent(parent, false);
        textRect.anchorMin = textRect.anchorMax = new Vector2(0.5f, 0.5f);
        textRect.pivot = new Vector2(0.5f, 0.5f);
        // The label sits on the same centre as the slider but is taller (38 vs 18).
        // `SetAsLastSibling` draws it on top of the bar.
        textRect.anchoredPosition = sliderRect.anchoredPosition;
        textRect.sizeDelta = new Vector2(400f, 38f);
        textRect.localScale = Vector3.one;
        textRect.localRotation = Quaternion.identity;
        textRect.SetAsLastSibling();
        waveIndexText.gameObject.SetActive(true);
        waveIndexText.enabled = true;
        waveIndexText.color = Color.white;
        waveIndexText.fontSize = 22;
        waveIndexText.resizeTextForBestFit = false;
        // Overflow on both axes keeps the 22-point label from wrapping or clipping inside its
        // rect.
        waveIndexText.horizontalOverflow = HorizontalWrapMode.Overflow;
        waveIndexText.verticalOverflow = VerticalWrapMode.Overflow;
        waveIndexText.alignment = TextAnchor.MiddleCenter;
        var shadow = waveIndexText.GetComponent<Shadow>();
        if (!shadow) shadow = waveIndexText.gameObject.AddComponent<Shadow>();
        shadow.effectColor = new Color(0f, 0f, 0f, .9f);
        shadow.effectDistance = new Vector2(1f, -1f);

        var detailsObject = new GameObject("Wave details", typeof(RectTransform), typeof(Image), typeof(Button));
        var detailsRect = (RectTransform)detailsObject.transform;
        detailsRect.SetParent(parent, false);
        detailsRect.anchorMin = detailsRect.anchorMax = new Vector2(0.5f, 0.5f);
        detailsRect.pivot = new Vector2(1f, 0.5f);
        // The button's right edge is 12 units left of the slider's left edge: 0 − (200 + 12) =
        // −212.
        detailsRect.anchoredPosition = sliderRect.anchoredPosition -
            new Vector2(sliderRect.sizeDelta.x * 0.5f + 12f, 0f);
        detailsRect.sizeDelta = new Vector2(110f, 38f);
        var background = detailsObject.GetComponent<Image>();
        background.color = new Color(.04f, .32f, .42f, .95f);
        detailsButton = detailsObject.GetComponent<Button>();
        detailsButton.targetGraphic = background;
        detailsButton.onClick.AddListener(WaveReportFlow.OpenLatestReport);
        var captionObject = new GameObject("Caption", typeof(RectTransform), typeof(Text));
        var caption = captionObject.GetComponent<Text>();
        caption.rectTransform.SetParent(detailsRect, false);
        caption.rectTransform.anchorMin = Vector2.zero;
        caption.rectTransform.anchorMax = Vector2.one;
        caption.rectTransform.offsetMin = caption.rectTransform.offsetMax = Vector2.zero;
        caption.font = waveIndexText.font;
        caption.fontSize = 20;
        caption.color = Color.white;
        caption.alignment = TextAnchor.MiddleCenter;
        caption.raycastTarget = false;
        // Falls back to English when there is no localization manager; the caption is set only
        // once here.
        var language = LocalizationManager.Instance ? LocalizationManager.Instance.CurrentLang : Lang.en;
        caption.text = language == Lang.zh || language == Lang.zhTW ? "波次详情" : "DETAILS";
        // Initial visibility only; Update re-evaluates it every frame.
        detailsObject.SetActive(WaveReportFlow.HasLatestReport);

        var gameManager = GameManager.instance;
        if (gameManager && gameManager.currentPlanetDataSO)
        {
            // Asks the game manager to write the wave label again after restyling, only when a
            // planet is loaded.
            gameManager.ShowWaveIndexText();
        }
    }

    void Update()
    {
        // If Start returned early for lack of a RectTransform, no button exists and Update does
        // nothing.
        if (!detailsButton) return;
        var gameManager = GameManager.instance;
        // The button stays hidden until a report exists and the game state is not Title; it is
        // disabled while paused or a report modal is open.
        detailsButton.gameObject.SetActive(gameManager && gameManager.thisGameState != GameManager.GameState.Title &&
                                           WaveReportFlow.HasLatestReport);
        detailsButton.interactable = gameManager && !gameManager.paused && !WaveReportFlow.ModalOpen;
    }

    public void UpdateSlider(float value)
    {
        waveTimerSlider.value = value;
    }

    public void UpdateWaveIndex(string _string)
    {
        waveIndexText.text = _string;
    }
}
