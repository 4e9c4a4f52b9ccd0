// Stand-in for the game engine's Transform and RectTransform: the object hierarchy and its positions.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;
        internal Vector3 localPos;
        Quaternion localRot = Quaternion.identity;
        Vector3 scale = Vector3.one;

        internal virtual void CopyFrom(Transform other) { localPos = other.localPos; localRot = other.localRot; scale = other.scale; }

        public Transform parent { get => parentTransform; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t.parentTransform != null) t = t.parentTransform; return t; } }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => new List<Transform>(children).GetEnumerator();

        public virtual Vector3 localPosition { get => localPos; set => localPos = value; }
        public Quaternion localRotation { get => localRot; set => localRot = value; }
        public Vector3 localScale { get => scale; set => scale = value; }
        public Vector3 localEulerAngles { get => localRot.eulerAngles; set => localRot = Quaternion.Euler(value); }

        public Vector3 position
        {
            get => parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition);
            set => localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentTransform == null ? localRot : parentTransform.rotation * localRot;
            set => localRot = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => parentTransform == null ? scale : Vector3.Scale(parentTransform.lossyScale, scale);
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }
        public Vector3 forward => rotation * Vector3.forward;

        public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }
        public void SetLocalPositionAndRotation(Vector3 p, Quaternion r) { localPosition = p; localRotation = r; }
        public Vector3 TransformPoint(Vector3 p)
        {
            var local = localRot * Vector3.Scale(scale, p) + localPosition;
            return parentTransform == null ? local : parentTransform.TransformPoint(local);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var local = parentTransform == null ? p : parentTransform.InverseTransformPoint(p);
            var v = Quaternion.Inverse(localRot) * (local - localPosition);
            return new Vector3(Div(v.x, scale.x), Div(v.y, scale.y), Div(v.z, scale.z));
        }
        static float Div(float a, float b) => b == 0 ? 0 : a / b;
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
        public Vector3 TransformVector(Vector3 v) => TransformPoint(v) - TransformPoint(Vector3.zero);
        public Vector3 InverseTransformVector(Vector3 v) => InverseTransformPoint(v) - InverseTransformPoint(Vector3.zero);
        public void Translate(Vector3 d) => position += rotation * d;
        public void Translate(Vector3 d, Space space) { if (space == Space.World) position += d; else Translate(d); }
        public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z));
        public void Rotate(Vector3 euler) => localRot = localRot * Quaternion.Euler(euler);
        public void Rotate(Vector3 euler, Space space) { if (space == Space.World) rotation = Quaternion.Euler(euler) * rotation; else Rotate(euler); }
        public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z));
        public void Rotate(Vector3 axis, float angle) => localRot = localRot * Quaternion.AngleAxis(angle, axis);
        public void LookAt(Transform target) => LookAt(target.position);
        public void LookAt(Vector3 target) { var d = target - position; if (d != Vector3.zero) rotation = Quaternion.LookRotation(d); }

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentTransform) return;
            if (p != null && p.IsChildOf(this)) { Debug.LogError("Cannot parent a transform to itself or to one of its children."); return; }
            var before = StandInLoop.Snapshot(gameObject);
            Vector3 wp = position; Quaternion wr = rotation; Vector3 ws = lossyScale;
            parentTransform?.children.Remove(this);
            parentTransform = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                position = wp; rotation = wr;
                var ps = p == null ? Vector3.one : p.lossyScale;
                scale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
            }
            StandInLoop.ApplyActivation(before);
        }
        internal void Detach() { parentTransform?.children.Remove(this); parentTransform = null; }
        public void DetachChildren() { foreach (var c in children.ToArray()) c.SetParent(null); }
        public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t.parentTransform) if (t == p) return true; return false; }
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (var part in n.Split('/'))
            {
                Transform next = null;
                foreach (var c in t.children) if (c.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }
        /// <summary>
        /// A transform without a parent always reports index 0 in this stub, unlike Unity, which
        /// gives a root object's position among the scene's root objects.
        /// </summary>
        public int GetSiblingIndex() => parentTransform == null ? 0 : parentTransform.children.IndexOf(this);
        public void SetSiblingIndex(int index)
        {
            // Without a parent this call does nothing in this stub, while Unity reorders the
            // object among the scene's root objects.
            if (parentTransform == null) return;
            var list = parentTransform.children;
            list.Remove(this);
            list.Insert(Mathf.Clamp(index, 0, list.Count), this);
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
        /// <summary>
        /// hasChanged is a plain stored flag that no position, rotation or scale change sets in
        /// this stub, unlike Unity, which sets it to true whenever the transform changes.
        /// </summary>
        public bool hasChanged { get; set; }
    }

    public enum Space { World, Self }

    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }
        public enum Edge { Left, Right, Top, Bottom }
        Vector2 anchoredPos, size = new Vector2(100, 100);
        float z;
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition { get => anchoredPos; set => anchoredPos = value; }
        public Vector3 anchoredPosition3D { get => new Vector3(anchoredPos.x, anchoredPos.y, z); set { anchoredPos = value; z = value.z; } }
        public Vector2 sizeDelta { get => size; set => size = value; }

        internal override void CopyFrom(Transform other)
        {
            base.CopyFrom(other);
            if (other is RectTransform r)
            {
                anchoredPos = r.anchoredPos; size = r.size; z = r.z;
                anchorMin = r.anchorMin; anchorMax = r.anchorMax; pivot = r.pivot;
            }
            else { anchoredPos = other.localPos; z = other.localPos.z; }
        }

        Rect ParentRect => parent is RectTransform p ? p.rect : new Rect(-Screen.width / 2f, -Screen.height / 2f, Screen.width, Screen.height);
        Vector2 AnchorReference
        {
            get
            {
                var pr = ParentRect;
                var a = anchorMin + Vector2.Scale(anchorMax - anchorMin, pivot);
                return pr.min + Vector2.Scale(pr.size, a);
            }
        }
        public override Vector3 localPosition
        {
            get { var p = AnchorReference + anchoredPos; return new Vector3(p.x, p.y, z); }
            set { anchoredPos = (Vector2)value - AnchorReference; z = value.z; }
        }
        public Rect rect
        {
            get
            {
                var s = size + Vector2.Scale(anchorMax - anchorMin, ParentRect.size);
                return new Rect(-Vector2.Scale(pivot, s), s);
            }
        }
        public Vector2 offsetMin
        {
            get => anchoredPos - Vector2.Scale(size, pivot);
            set { var d = value - offsetMin; size -= d; anchoredPos += Vector2.Scale(d, Vector2.one - pivot); }
        }
        public Vector2 offsetMax
        {
            get => anchoredPos + Vector2.Scale(size, Vector2.one - pivot);
            set { var d = value - offsetMax; size += d; anchoredPos += Vector2.Scale(d, pivot); }
        }
        public void SetSizeWithCurrentAnchors(Axis axis, float s)
        {
            var parentSize = ParentRect.size;
            var v = size;
            int i = (int)axis;
            v[i] = s - parentSize[i] * (anchorMax[i] - anchorMin[i]);
            size = v;
        }
        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float s)
        {
            int axis = edge == Edge.Top || edge == Edge.Bottom ? 1 : 0;
            bool end = edge == Edge.Top || edge == Edge.Right;
            var min = anchorMin; var max = anchorMax; var piv = pivot; var pos = anchoredPos; var sd = size;
            min[axis] = max[axis] = end ? 1 : 0;
            sd[axis] = s;
            pos[axis] = end ? -inset - s * (1 - piv[axis]) : inset + s * piv[axis];
            anchorMin = min; anchorMax = max; anchoredPos = pos; size = sd;
        }
        public void GetWorldCorners(Vector3[] corners)
        {
            var r = rect;
            corners[0] = TransformPoint(new Vector3(r.xMin, r.yMin));
            corners[1] = TransformPoint(new Vector3(r.xMin, r.yMax));
            corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax));
            corners[3] = TransformPoint(new Vector3(r.xMax, r.yMin));
        }
        public void GetLocalCorners(Vector3[] corners)
        {
            var r = rect;
            corners[0] = new Vector3(r.xMin, r.yMin); corners[1] = new Vector3(r.xMin, r.yMax);
            corners[2] = new Vector3(r.xMax, r.yMax); corners[3] = new Vector3(r.xMax, r.yMin);
        }
        /// <summary>
        /// Empty in this stub, unlike Unity, where it forces the rect data to be recalculated; here
        /// rect and localPosition are worked out on every read.
        /// </summary>
        public void ForceUpdateRectTransforms() { }
    }
}
