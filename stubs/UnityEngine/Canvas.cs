// Stand-in for the engine's UI module types in UnityEngine: Canvas (sizes its root rect to the screen, rebuilds dirty
// graphics once per frame), CanvasGroup, CanvasRenderer, RectTransformUtility and the text/layout value types.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    /// <summary>
    /// Unity's TextAnchor has nine values; this stub lacks LowerLeft, LowerCenter and LowerRight.
    /// </summary>
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight }
    /// <summary>
    /// Unity's FontStyle also has Italic and BoldAndItalic, which this stub lacks.
    /// </summary>
    public enum FontStyle { Normal, Bold }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }

    /// <summary>
    /// Unity's RectOffset also has a vertical property (top plus bottom); this stub has only
    /// horizontal.
    /// </summary>
    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public int horizontal => left + right;
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        static readonly List<Canvas> all = new List<Canvas>();
        static Canvas() => StandInLoop.Tick += ForceUpdateCanvases;
        public Canvas() => all.Add(this);

        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }
        public float scaleFactor { get; set; } = 1f;
        public Canvas rootCanvas
        {
            get
            {
                var root = this;
                for (var t = transform.parent; t; t = t.parent) { var c = t.GetComponent<Canvas>(); if (c) root = c; }
                return root;
            }
        }
        // World-space canvases without a camera take events through the main camera.
        internal Camera eventCamera => renderMode == RenderMode.ScreenSpaceOverlay ? null : worldCamera ? worldCamera : renderMode == RenderMode.WorldSpace ? Camera.main : null;

        // A screen-space root canvas covers the screen: overlay canvases in pixel units, camera canvases 100 units ahead of the camera.
        internal void Fit()
        {
            if (renderMode == RenderMode.WorldSpace || !isActiveAndEnabled || rootCanvas != this || !(transform is RectTransform rt)) return;
            var scaler = GetComponent<CanvasScaler>();
            if (scaler && scaler.enabled) scaleFactor = scaler.Scale();
            float w = Screen.width, h = Screen.height;
            var center = new Vector3(w / 2, h / 2);
            float unit = 1f;
            var cam = eventCamera;
            if (cam)
            {
                center = cam.ScreenToWorldPoint(new Vector3(w / 2, h / 2, 100f));
                unit = Vector3.Distance(center, cam.ScreenToWorldPoint(new Vector3(w / 2 + 1, h / 2, 100f)));
            }
            rt.rotation = cam ? cam.transform.rotation : Quaternion.identity;
            rt.anchorMin = rt.anchorMax = Vector2.zero;
            rt.pivot = new Vector2(.5f, .5f);
            rt.sizeDelta = new Vector2(w / scaleFactor, h / scaleFactor);
            rt.localScale = Vector3.one * (unit * scaleFactor);
            rt.position = center;
        }

        public static void ForceUpdateCanvases()
        {
            all.RemoveAll(c => !c);
            foreach (var c in all.ToArray()) if (c.gameObject) c.Fit();
            Graphic.RebuildDirty();
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public sealed class CanvasRenderer : Component
    {
        Color color = Color.white;
        public bool cull { get; set; }
        public void SetColor(Color value) => color = value;
        public void SetAlpha(float alpha) => color.a = alpha;
        public float GetAlpha() => color.a;
    }

    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => cam ? (Vector2)cam.WorldToScreenPoint(worldPoint) : (Vector2)worldPoint;

        // Without a camera, screen pixels are world units (overlay canvases); with one, the point is taken at the rect's depth.
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            Vector3 world = new Vector3(screenPoint.x, screenPoint.y, rect.position.z);
            if (cam) world = cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, Vector3.Dot(rect.position - cam.transform.position, cam.transform.forward)));
            localPoint = rect.InverseTransformPoint(world);
            // This stub always returns true. Unity returns false when the ray through the screen
            // point misses the rect's plane, so RectangleContainsScreenPoint can never be turned
            // down by that case here.
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam) =>
            ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out var p) && rect.rect.Contains(p);
    }
}
