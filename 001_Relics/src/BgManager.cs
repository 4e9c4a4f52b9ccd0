/*
 * Keeps the battle backdrop in order: one space background and thirteen planet backgrounds.
 * LoadSpace and LoadPlanet switch on at most one of them. Awake records each planet background's
 * renderer, starting scale and position. LateUpdate resets them every frame and then enlarges the
 * active one around the battle-field centre until it covers the orthographic camera's view. In
 * endless levels, Update and EnsureLivingPlanet give planetBBg an animated shader material and
 * feed it a running time; RestorePlanetMaterial puts the earlier material back and destroys the
 * created one.
 */
using UnityEngine;

public class BgManager : MonoBehaviour
{
    /// <summary>
    /// The property ID is resolved once, so the per-frame SetFloat in Update does no string lookup.
    /// </summary>
    private static readonly int LivingTimeId = Shader.PropertyToID("_LivingTime");

    public static BgManager instance = null;

    public GameObject spaceBg;
    public GameObject planetABg;
    public GameObject planetBBg;
    public GameObject planetCBg;
    public GameObject planetDBg;
    public GameObject planetEBg;
    public GameObject planetFBg;
    public GameObject planetGBg;
    public GameObject planetHBg;
    public GameObject planet11Bg;
    public GameObject planet12Bg;
    public GameObject planet15Bg;
    public GameObject planet14Bg;
    public GameObject planet13Bg;

    [SerializeField] Material livingPlanetMaterial;
    [SerializeField] Material originalPlanetMaterial;
    [SerializeField] SpriteRenderer livingPlanet;
    [SerializeField] float livingTime;


    SpriteRenderer[] planetBackgrounds;
    Vector3[] backgroundScales;
    Vector3[] backgroundPositions;

    private void Awake()
    {
        instance = this;
        // The three arrays built below are parallel to this list. A slot whose object is
        // unassigned keeps a null renderer, and LateUpdate skips it.
        GameObject[] backgroundObjects =
        {
            planetABg,
            planetBBg,
            planetCBg,
            planetDBg,
            planetEBg,
            planetFBg,
            planetGBg,
            planetHBg,
            planet11Bg,
            planet12Bg,
            planet13Bg,
            planet14Bg,
            planet15Bg
        };

        planetBackgrounds = new SpriteRenderer[backgroundObjects.Length];
        backgroundScales = new Vector3[backgroundObjects.Length];
        backgroundPositions = new Vector3[backgroundObjects.Length];
        for (int i = 0; i < backgroundObjects.Length; i++)
        {
            // Unassigned backgrounds leave their slots at default values instead of throwing.
            if (!backgroundObjects[i])
            {
                continue;
            }

            planetBackgrounds[i] = backgroundObjects[i].GetComponent<SpriteRenderer>();
            backgroundScales[i] = backgroundObjects[i].transform.localScale;
            backgroundPositions[i] = backgroundObjects[i].transform.localPosition;
        }
    }

    void LateUpdate()
    {
        // Scaling only runs for an orthographic camera, because the view size below is derived
        // from orthographicSize.
        Camera activeCamera = MainCam.instance ? MainCam.instance.thisCamera : null;
        if (!activeCamera || !activeCamera.orthographic || planetBackgrounds == null)
        {
            return;
        }

        for (int i = 0; i < planetBackgrounds.Length; i++)
        {
            SpriteRenderer background = planetBackgrounds[i];
            if (!background || !background.gameObject.activeInHierarchy)
            {
                continue;
            }

            Transform backgroundTransform = background.transform;

            // 先还原出生时的大小和位置，避免上一帧缩放叠加
            backgroundTransform.localScale = backgroundScales[i];
            backgroundTransform.localPosition = backgroundPositions[i];

            // Bounds are read after the reset, so they measure the background at its recorded size
            // and place.
            Bounds bounds = background.bounds;
            // A renderer with no visible size would make CoverFactor divide by zero extents, so it
            // is left at its recorded state.
            if (bounds.extents.x <= 0f || bounds.extents.y <= 0f)
            {
                continue;
            }

            // 以战场区域中心（不是背景自己的中心）为基准，保证星球相对区域边框的位置全程不变
            Vector3 battleFieldCenter = TheBase.instance
                ? TheBase.instance.transform.position
                : bounds.center;

            // 相机以战场区域中心为缩放中心，比较"区域中心到相机"和"区域中心到背景中心"的偏移，
            // 让背景始终慢于相机、不走到区域之前压下区域，并朝相机偏移方向放大覆盖镜头
            Vector3 cameraPosition = activeCamera.transform.position;
            // The half-view is widened by 0.1 as a margin. For example, size 5 and aspect 16/9
            // give 5 × 1.778 + 0.1 ≈ 8.99 horizontally and 5.1 vertically.
            float halfViewX = activeCamera.orthographicSize * activeCamera.aspect + 0.1f;
            float halfViewY = activeCamera.orthographicSize + 0.1f;

            // Take the larger need of the two axes, never below 1. Example on x: camera offset 2,
            // centre offset 0, extent 8, half-view 9 gives (2+9)/8 = 1.375 for the right edge and
            // (9−2)/8 = 0.875 for the left, so 1.375.
            float scaleFactor = Mathf.Max(
                1f,
                CoverFactor(cameraPosition.x - battleFieldCenter.x, bounds.center.x - battleFieldCenter.x, bounds.extents.x, halfViewX),
                CoverFactor(cameraPosition.y - battleFieldCenter.y, bounds.center.y - battleFieldCenter.y, bounds.extents.y, halfViewY)
            );

            // A factor of about 1 needs no change, since the recorded scale and position are
            // already in place.
            if (scaleFactor <= 1.0001f)
            {
                continue;
            }

            // 绕战场区域中心等比放大，而不是绕自己的中心放大（那样相机偏移更大的一侧新露出空隙，
            // 导致星球相对区域边框发生水平或垂直位移）
            backgroundTransform.localScale = backgroundScales[i] * scaleFactor;

            Vector3 position = backgroundTransform.position;
            // The position moves away from the battle-field centre by the same factor as the
            // scale. With centre x 0, background x 3 and factor 1.5, it goes to x 4.5.
            position = battleFieldCenter + (position - battleFieldCenter) * scaleFactor;
            // Depth is kept, so sorting against other layers does not change.
            position.z = backgroundTransform.position.z;
            backgroundTransform.position = position;
        }
    }

    /// <summary>
    /// 以战场区域中心为缩放中心，把背景中心到某一边缘的距离放大到至少“相机到战场区域中心”的偏移 + 视野半宽，
    /// 返回所需的最小放大倍数。
    /// </summary>
    static float CoverFactor(float cameraOffset, float centerOffset, float extent, float halfView)
    {
        // An edge at or behind the centre on that side would give a zero or negative divisor, so
        // that side is skipped.
        const float minOffset = 0.0001f;
        float factor = 1f;

        // The far edge sits extent + centerOffset from the battle-field centre. It must reach the
        // camera's far view edge at cameraOffset + halfView.
        if (extent + centerOffset > minOffset)
        {
            factor = Mathf.Max(factor, (cameraOffset + halfView) / (extent + centerOffset));
        }

        // The near edge sits extent − centerOffset from the centre on the other side. It must
        // reach halfView − cameraOffset.
        if (extent - centerOffset > minOffset)
        {
            factor = Mathf.Max(factor, (halfView - cameraOffset) / (extent - centerOffset));
        }

        return factor;
    }

    public void LoadSpace()
    {
        // The animated material is undone before the planet objects are switched off.
        RestorePlanetMaterial();
        spaceBg.gameObject.SetActive(true);

        planetABg.gameObject.SetActive(false);
        planetBBg.gameObject.SetActive(false);
        planetCBg.gameObject.SetActive(false);
        planetDBg.gameObject.SetActive(false);
        planetEBg.gameObject.SetActive(false);
        planetFBg.gameObject.SetActive(false);
        planetGBg.gameObject.SetActive(false);
        planetHBg.gameObject.SetActive(false);
        planet11Bg.gameObject.SetActive(false);
        planet12Bg.gameObject.SetActive(false);
        planet13Bg.gameObject.SetActive(false);
        planet14Bg.gameObject.SetActive(false);
        planet15Bg.gameObject.SetActive(false);
    }

    public void LoadPlanet(int planetIndex)
    {
        // Everything is reset to the space state first, so exactly the earlier planet is hidden
        // before the new one is chosen.
        LoadSpace();
        spaceBg.gameObject.SetActive(false);

        // The level data can override the caller's index with its own sprite index.
        if (GameManager.instance.currentPlanetDataSO.useCustomPlanetBGSprite)
        {
            planetIndex = GameManager.instance.currentPlanetDataSO.customPlanetBGSpriteIndex;
        }

        // The index is 1-based. 1 selects planetABg, and 0 or negatives clamp to the same slot. 14
        // also selects planetABg. Above 14, no planet background is shown. Slots 8 to 12 map to
        // planet11Bg to planet15Bg in that order.
        planetIndex--;
        planetIndex = Mathf.Clamp(planetIndex, 0, int.MaxValue);

        switch (planetIndex)
        {
            case 0:
                planetABg.gameObject.SetActive(true);
                break;
            case 1:
                planetBBg.gameObject.SetActive(true);
                break;
            case 2:
                planetCBg.gameObject.SetActive(true);
                break;
            case 3:
                planetDBg.gameObject.SetActive(true);
                break;
            case 4:
                planetEBg.gameObject.SetActive(true);
                break;
            case 5:
                planetFBg.gameObject.SetActive(true);
                break;
            case 6:
                planetGBg.gameObject.SetActive(true);
                break;
            case 7:
                planetHBg.gameObject.SetActive(true);
                break;
            case 8:
                planet11Bg.gameObject.SetActive(true);
                break;
            case 9:
                planet12Bg.gameObject.SetActive(true);
                break;
            case 10:
                planet13Bg.gameObject.SetActive(true);
                break;
            case 11:
                planet14Bg.gameObject.SetActive(true);
                break;
            case 12:
                planet15Bg.gameObject.SetActive(true);
                break;
            case 13:
                planetABg.gameObject.SetActive(true);
                break;
        }

        // This runs after activation because EnsureLivingPlanet requires planetBBg to be active.
        EnsureLivingPlanet();
    }

    /// <summary>
    /// If a living material already exists, it is only reassigned to the stored renderer. Otherwise
    /// one is built only in an endless level with planetBBg active and the shader supported.
    /// </summary>
    void EnsureLivingPlanet()
    {
        if (livingPlanetMaterial)
        {
            if (livingPlanet && livingPlanet.sharedMaterial != livingPlanetMaterial)
            {
                livingPlanet.sharedMaterial = livingPlanetMaterial;
            }
            return;
        }

        GameManager gm = GameManager.instance;
        if (!gm || !gm.currentPlanetDataSO || !gm.currentPlanetDataSO.endlessLevel || !planetBBg.activeInHierarchy)
        {
            return;
        }

        livingPlanet = planetBBg.GetComponent<SpriteRenderer>();
        // The shader is loaded from a Resources folder. A missing or unsupported shader leaves the
        // normal material untouched.
        Shader livingShader = Resources.Load<Shader>("Shaders/EndlessLivingPlanet");
        if (!livingPlanet || !livingShader || !livingShader.isSupported)
        {
            return;
        }

        // The current material is remembered so RestorePlanetMaterial can put it back.
        originalPlanetMaterial = livingPlanet.sharedMaterial;
        // 当前材质已经是动态着色器时，改用普通星球的材质作为还原目标
        if (originalPlanetMaterial && originalPlanetMaterial.shader == livingShader && planetABg)
        {
            SpriteRenderer fallbackRenderer = planetABg.GetComponent<SpriteRenderer>();
            if (fallbackRenderer)
            {
                originalPlanetMaterial = fallbackRenderer.sharedMaterial;
            }
        }

        // This material is created here, so RestorePlanetMaterial destroys it when reverting.
        livingPlanetMaterial = new Material(livingShader) { name = "Endless animated atmosphere" };
        livingPlanet.sharedMaterial = livingPlanetMaterial;
        // The animation time restarts for each newly built material.
        livingTime = 0f;
    }

    void Update()
    {
        GameManager gm = GameManager.instance;
        // Leaving endless mode or returning to the title reverts the material at once.
        if (!gm || !gm.currentPlanetDataSO || !gm.currentPlanetDataSO.endlessLevel ||
            gm.thisGameState == GameManager.GameState.Title)
        {
            RestorePlanetMaterial();
            return;
        }

        // This is called every frame, so the material is built as soon as planetBBg becomes active
        // in an endless level, and only once while it exists.
        EnsureLivingPlanet();

        if (!livingPlanetMaterial || !livingPlanet || !livingPlanet.gameObject.activeInHierarchy)
        {
            return;
        }

        // 用 unscaledDeltaTime 并限制单帧上限，避免暂停/慢动作影响动画速度
        livingTime += Mathf.Min(Time.unscaledDeltaTime, 0.1f);
        livingPlanetMaterial.SetFloat(LivingTimeId, livingTime);
    }

    /// <summary>
    /// This can be called repeatedly. After the first call the references are null, and later calls
    /// do nothing until EnsureLivingPlanet builds a new material.
    /// </summary>
    void RestorePlanetMaterial()
    {
        if (livingPlanet && originalPlanetMaterial)
        {
            livingPlanet.sharedMaterial = originalPlanetMaterial;
        }

        if (livingPlanetMaterial)
        {
            // The material is destroyed explicitly, because a material made with new Material is
            // not freed along with the renderer.
            Destroy(livingPlanetMaterial);
        }

        livingPlanetMaterial = null;
        originalPlanetMaterial = null;
        livingPlanet = null;
    }

    private void OnDestroy()
    {
        // The original material is returned to the sprite renderer before this component goes
        // away.
        RestorePlanetMaterial();
    }
}
