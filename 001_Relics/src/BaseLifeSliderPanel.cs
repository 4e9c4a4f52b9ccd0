/*
 * Keeps the base's health slider floating above the base on screen. Each LateUpdate finds the
 * top-center of the base's visible sprites, projects that point to the screen, converts it into
 * the parent rect's local space and raises it by baseGap. Other code sets the fill through
 * UpdateSlider.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

//把"血条UI"放到最后初始化=========================
[DefaultExecutionOrder(1000)]
public class BaseLifeSliderPanel : MonoBehaviour
{
    public static BaseLifeSliderPanel instance;
    public Slider lifeSlider;
    public Text valueText;
    [SerializeField]
    private float baseGap = 30f;
    private RectTransform panelRect;
    private Canvas canvas;
    /// <summary>
    /// Reused buffer for GetComponentsInChildren, which refills it each frame, so no new list is
    /// allocated per frame.
    /// </summary>
    private readonly List<SpriteRenderer> baseRenderers = new List<SpriteRenderer>();

    private void Awake()
    {
        // Singleton reference; if several panels exist, the last one to run Awake is kept.
        instance = this;
        panelRect = transform as RectTransform;
        canvas = GetComponentInParent<Canvas>();
    }

    // Start is called before the first frame update
    void Start()
    {
       PolishedHudBar.Apply(lifeSlider, null, true);
        if (valueText) valueText.gameObject.SetActive(false);
    }

    private void LateUpdate()
    {
        var baseObject = TheBase.instance;
        var camera = MainCam.instance ? MainCam.instance.thisCamera : Camera.main;
        // If any reference is missing, the frame is skipped and the panel keeps its last position.
        if (!baseObject || !camera || !panelRect || !canvas) return;
        var parentRect = panelRect.parent as RectTransform;
        if (!parentRect) return;
        Vector3 anchor = baseObject.transform.position;
        if (baseObject.baseSpriteRenderer)
        {
            baseObject.baseSpriteRenderer.GetComponentsInChildren(false, baseRenderers);
            bool has = false; Bounds bounds = default;
            // Disabled renderers and renderers with no sprite are ignored. The first valid one
            // seeds the bounds, so a default Bounds at the origin is never merged in.
            foreach (var r in baseRenderers) if (r.enabled && r.sprite)
            { if (!has) { bounds = r.bounds; has = true; } else bounds.Encapsulate(r.bounds); }
            // The anchor is the top-center of the merged bounds. If no renderer qualified, it
            // stays at the base's pivot.
            if (has) anchor = new Vector3(bounds.center.x, bounds.max.y, bounds.center.z);
        }
        Vector3 screen = camera.WorldToScreenPoint(anchor);
        // A non-positive z means the point is behind the camera, where the projected screen
        // position would be mirrored.
        if (screen.z <= 0) return;
        Canvas root = canvas.rootCanvas;
        // Screen-space overlay canvases need a null camera for the conversion; other render modes
        // use the canvas camera.
        Camera referenceCamera = root.renderMode == RenderMode.ScreenSpaceOverlay ? null : root.worldCamera;
        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(parentRect, screen, referenceCamera, out var local))
        {
            local.y += baseGap;
            // panelRect.position is in world space, so the local point is transformed back before
            // it is assigned.
            panelRect.position = parentRect.TransformPoint(new Vector3(local.x, local.y, 0f));
        }
    }
    
    public void UpdateSlider(float percent)
    {
        lifeSlider.value = percent;
    }

    public void ShowValueText(string _string)
    {
        if (valueText) valueText.gameObject.SetActive(false);
    }
}
