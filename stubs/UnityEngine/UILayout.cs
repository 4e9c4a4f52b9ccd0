// Stand-in for the engine's UI module (UnityEngine.UI) layout, mask, effect and canvas helper components: they hold
// their settings; layout passes are not run. CanvasScaler gives its canvas a scale factor.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding = new RectOffset();
        public TextAnchor childAlignment;
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing;
        public bool childControlWidth, childControlHeight, childForceExpandWidth = true, childForceExpandHeight = true;
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Corner { UpperLeft }
        public enum Axis { Horizontal }
        public enum Constraint { Flexible, FixedColumnCount }
        public Vector2 cellSize = new Vector2(100f, 100f), spacing;
        public Corner startCorner;
        public Axis startAxis;
        public Constraint constraint;
        public int constraintCount = 2;
    }

    public class LayoutElement : UIBehaviour
    {
        public bool ignoreLayout;
        public float minHeight = -1f;
    }

    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, PreferredSize }
        public FitMode horizontalFit, verticalFit;
    }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// Both do nothing here; Unity recomputes the layout at once or marks it for the next
        /// layout pass.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
        public static void MarkLayoutForRebuild(RectTransform rect) { }
    }

    public class Mask : UIBehaviour { public bool showMaskGraphic = true; }
    public class RectMask2D : UIBehaviour { }

    public class Shadow : UIBehaviour
    {
        public Color effectColor = new Color(0f, 0f, 0f, .5f);
        public Vector2 effectDistance = new Vector2(1f, -1f);
    }

    public class Outline : Shadow { }

    // Its presence on a canvas lets EventSystem.RaycastAll hit that canvas's graphics.
    public class GraphicRaycaster : UIBehaviour { }

    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize }
        public ScaleMode uiScaleMode;
        public Vector2 referenceResolution = new Vector2(800f, 600f);
        public float matchWidthOrHeight;

        // Screen-size scaling blends the width and height ratios geometrically by matchWidthOrHeight.
        internal float Scale() => uiScaleMode == ScaleMode.ScaleWithScreenSize
            ? Mathf.Pow(2f, Mathf.Lerp(System.MathF.Log(Screen.width / referenceResolution.x, 2f), System.MathF.Log(Screen.height / referenceResolution.y, 2f), matchWidthOrHeight))
            : 1f;

        /// <summary>
        /// The canvas is fitted only on enable; Unity's CanvasScaler recomputes its scale every
        /// frame.
        /// </summary>
        protected override void OnEnable() { var canvas = GetComponent<Canvas>(); if (canvas) canvas.Fit(); }
    }
}
