/*
 * Controls the orthographic main camera: wheel zoom during play, fixed space and mining framings,
 * a landing zoom-in, a retrofit close-up driven by external progress, a title-screen mouse drift,
 * and rotation shakes. targetViewSize is the zoom goal that Update eases toward, and each mode
 * sets it so normal zoom resumes from the right size. While landing or retrofit is active, Update
 * skips, and retrofit also stops the drift. Each scripted view needs Begin, any number of progress
 * calls, then End or Finish.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

public class MainCam : MonoBehaviour
{
    public static MainCam instance;
    public Camera thisCamera;
    private Tween shakeTween;
    private Quaternion rotationBeforeShake;
    /// <summary>
    /// Zoom goal; Awake replaces the serialized value with the camera's starting size.
    /// </summary>
    [SerializeField] private float targetViewSize = 7.5f;
    /// <summary>
    /// Reused buffer, so the per-frame UI raycast does not allocate a new list.
    /// </summary>
    private readonly List<RaycastResult> pointerHits = new List<RaycastResult>(16);
    private PointerEventData scrollPointer;
    private EventSystem scrollEventSystem;
    private const float MinimumViewSize = 4f;
    private const float MaximumViewSize = 10f;
    private const float MiningViewSize = 7.5f;
    private const float LandingViewSize = 11.5f;
    private bool landingViewActive;
    /// <summary>
    /// The retrofit fields snapshot the camera so EndRetrofitView can restore position, size and
    /// zoom goal exactly.
    /// </summary>
    private bool retrofitViewActive;
    private Vector3 retrofitReturnPosition;
    private Vector3 retrofitFocus;
    private float retrofitReturnSize;
    private float retrofitReturnTarget;
    private float retrofitCloseSize;

    public void BeginRetrofitView(Vector3 focus, float height)
    {
        // Ignored while a retrofit runs, so a second call cannot overwrite the saved return state.
        if (retrofitViewActive || !thisCamera || !thisCamera.orthographic) return;

        // Stopping the shake restores the pre-shake rotation before the close-up begins.
        StopShake();
        retrofitViewActive = true;
        retrofitReturnPosition = transform.position;
        retrofitReturnSize = thisCamera.orthographicSize;
        retrofitReturnTarget = targetViewSize;
        retrofitFocus = new Vector3(focus.x, focus.y, transform.position.z);
        // The close size is 95% of height, at least 2.1, and never above the current size; height
        // 4 at size 7.5 gives 3.8, and height 1 gives 2.1.
        retrofitCloseSize = Mathf.Min(retrofitReturnSize, Mathf.Max(2.1f, height * 0.95f));
    }

    public void SetRetrofitViewProgress(float progress)
    {
        if (!retrofitViewActive || !thisCamera) return;

        // Progress is clamped to 0..1 and smoothed, so 0.5 lands at the exact midpoint while the
        // ends ease in and out.
        float blend = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(progress));
        transform.position = Vector3.Lerp(retrofitReturnPosition, retrofitFocus, blend);
        thisCamera.orthographicSize = Mathf.Lerp(
            retrofitReturnSize,
            retrofitCloseSize,
            blend
        );
    }

    public void EndRetrofitView()
    {
        if (!retrofitViewActive) return;

        retrofitViewActive = false;
        transform.position = retrofitReturnPosition;
        if (thisCamera)
        {
            thisCamera.orthographicSize = retrofitReturnSize;
        }

        // Restoring the goal stops Update from easing toward a size set before the close-up.
        targetViewSize = retrofitReturnTarget;
    }

    private void Awake()
    {
        thisCamera = GetComponent<Camera>();
        instance = this;
        targetViewSize = thisCamera.orthographicSize;
    }

    void Start()
    {

    }

    public void TurnToSpaceView()
    {
        landingViewActive = false;
        thisCamera.transform.position = new Vector3(0, 0, -10);
        thisCamera.orthographicSize = 6f;
        // Setting the goal equal to the new size stops Update from easing the size back.
        targetViewSize = thisCamera.orthographicSize;
    }

    public void TurnToMiningView()
    {
        landingViewActive = false;
        thisCamera.transform.position = new Vector3(0, -1.25f, -10);
        thisCamera.orthographicSize = MiningViewSize;
        targetViewSize = thisCamera.orthographicSize;
    }

    public void BeginLandingView()
    {
        if (!thisCamera || !thisCamera.orthographic) return;
        landingViewActive = true;
        // Starts at 11.5, wider than the wheel maximum of 10; the mining goal is set now for when
        // Update resumes.
        thisCamera.orthographicSize = LandingViewSize;
        targetViewSize = MiningViewSize;
    }

    public void SetLandingViewProgress(float progress)
    {
        if (!landingViewActive || !thisCamera) return;
        thisCamera.orthographicSize = Mathf.Lerp(
            LandingViewSize,
            MiningViewSize,
            Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(progress))
        );
    }

    public void FinishLandingView(bool restoreGameplayView)
    {
        if (!landingViewActive) return;
        landingViewActive = false;
        // With restoreGameplayView false, the size is left as is, and Update later eases it to the
        // mining goal set in BeginLandingView.
        if (!restoreGameplayView || !thisCamera) return;

        targetViewSize = MiningViewSize;
        thisCamera.orthographicSize = targetViewSize;
    }

    void Update()
    {
        // Keep the cinematic camera independent of normal mining/intro setup.
        if (retrofitViewActive) return;
        if (landingViewActive) return;

        GameManager gameManager = GameManager.instance;
        // Zoom runs only during active, unpaused play.
        if (!thisCamera || !thisCamera.orthographic
            || !gameManager
            || gameManager.paused
            || gameManager.thisGameState == GameManager.GameState.Title
            || gameManager.thisGamePlayingState != GameManager.GamePlayingState.Playing)
        {
            return;
        }

        float scrollDelta = Input.mouseScrollDelta.y;
        // Scrolling over a scroll view, a selectable control or a ContainerBase is left to the UI.
        if (Mathf.Abs(scrollDelta) > 0.001f && !PointerOverInteractiveUI())
        {
            // Scrolling up shrinks the size, zooming in, by 0.6 per notch within 4..10.
            targetViewSize = Mathf.Clamp(
                targetViewSize - scrollDelta * 0.6f,
                MinimumViewSize,
                MaximumViewSize);
        }

        // Frame-rate-independent easing on unscaled time: at 60 fps each frame closes about 21% of
        // the gap.
        thisCamera.orthographicSize = Mathf.Lerp(
            thisCamera.orthographicSize,
            targetViewSize,
            1f - Mathf.Exp(-14f * Time.unscaledDeltaTime));
    }

    private bool PointerOverInteractiveUI()
    {
        EventSystem eventSystem = EventSystem.current;
        if (!eventSystem) return false;

        // The pointer event is rebuilt only when the EventSystem changes.
        if (scrollPointer == null || scrollEventSystem != eventSystem)
        {
            scrollEventSystem = eventSystem;
            scrollPointer = new PointerEventData(eventSystem);
        }

        scrollPointer.Reset();
        scrollPointer.position = Input.mousePosition;
        pointerHits.Clear();
        eventSystem.RaycastAll(scrollPointer, pointerHits);

        for (int index = 0; index < pointerHits.Count; ++index)
        {
            RaycastResult hit = pointerHits[index];
            if (!hit.gameObject) continue;

            if (hit.gameObject.GetComponentInParent<UnityEngine.UI.ScrollRect>()
                || hit.gameObject.GetComponentInParent<UnityEngine.UI.Selectable>()
                || hit.gameObject.GetComponentInParent<ContainerBase>())
            {
                return true;
            }
        }

        return false;
    }

    private void FixedUpdate()
    {
        if (retrofitViewActive) return;
        if (GameManager.instance.thisGameState == GameManager.GameState.Title)
        {
            // On the title screen the camera follows the mouse's offset from screen centre at a
            // tiny scale; 400 pixels right moves it 0.02 units.
            Vector3 mousePos = Input.mousePosition - new Vector3(Screen.width, Screen.height) * 0.5f;
            mousePos *= 0.00005f;
            mousePos.z = transform.position.z;
            transform.localPosition = mousePos;
        }
    }

    public void CamShake()
    {
        Shake(0.15f, 0.2f, 2);
    }

    public void LaboratoryUpgradeShake(bool completed)
    {
        // A completed upgrade shakes longer, harder and with more vibrations.
        Shake(completed ? 0.28f : 0.18f, completed ? 0.48f : 0.28f, completed ? 12 : 9);
    }

    public void RelicSelectionShake()
    {
        Shake(0.24f, 0.65f, 10);
    }

    public void NuclearImpactShake()
    {
        Shake(0.65f, 1.05f, 18);
    }

    /// <summary>
    /// Only the z rotation shakes, so the 2D view tilts rather than moves; SetUpdate(true) runs the
    /// shake on unscaled time.
    /// </summary>
    private void Shake(float duration, float strength, int vibrato)
    {
        // Killing the previous shake first restores its start rotation, so overlapping shakes do
        // not leave a lasting tilt.
        StopShake();
        rotationBeforeShake = transform.localRotation;
        shakeTween = transform
            .DOShakeRotation(
                duration: duration,
                strength: new Vector3(0f, 0f, strength),
                vibrato: vibrato,
                randomness: 90f,
                fadeOut: true)
            .SetUpdate(true)
            .OnComplete(() =>
            {
                transform.localRotation = rotationBeforeShake;
                shakeTween = null;
            });
    }

    private void StopShake()
    {
        if (shakeTween == null) return;
        shakeTween.Kill();
        shakeTween = null;
        transform.localRotation = rotationBeforeShake;
    }

    private void OnDisable()
    {
        // Disabling ends any close-up and shake, so the camera is not left zoomed in or tilted.
        EndRetrofitView();
        StopShake();
    }
}
