// Stand-in for UnityEngine.Transform and RectTransform: parent/children, local and world
// position, rotation and scale (no shear), Find by name or path.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Keeps a parent and a child list for each transform. World position, rotation and scale are
    /// worked out by walking up the parents on every read, and SetParent reports each change of
    /// parent to Engine.
    /// </summary>
    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();
        Vector3 m_LocalPosition;
        Quaternion m_LocalRotation = Quaternion.identity;
        Vector3 m_LocalScale = Vector3.one;

        public Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
        public Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = value; }
        public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }
        public Vector3 localEulerAngles { get => m_LocalRotation.eulerAngles; set => m_LocalRotation = Quaternion.Euler(value); }

        public Transform parent
        {
            get => m_Parent;
            set => SetParent(value, true);
        }
        public Transform root { get { var t = this; while (t.m_Parent != null) t = t.m_Parent; return t; } }
        public int childCount => m_Children.Count;
        public Transform GetChild(int index) => m_Children[index];
        public IEnumerator GetEnumerator() => m_Children.ToList().GetEnumerator();
        public void SetAsLastSibling()
        {
            var list = m_Parent?.m_Children;
            if (list == null) return;
            list.Remove(this);
            list.Add(this);
        }

        public Vector3 position
        {
            get => m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition);
            set => m_LocalPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation;
            set => m_LocalRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale);
        public Vector3 up => rotation * Vector3.up;
        // Setting right turns the object in its plane so its x axis points along the value.
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.Euler(0, 0, Mathf.Atan2(value.y, value.x) * Mathf.Rad2Deg); }
        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        public Vector3 InverseTransformPoint(Vector3 p) => Divide(Quaternion.Inverse(rotation) * (p - position), lossyScale);
        public Vector3 TransformVector(Vector3 v) => rotation * Vector3.Scale(lossyScale, v);
        public Vector3 InverseTransformVector(Vector3 v) => Divide(Quaternion.Inverse(rotation) * v, lossyScale);
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        static Vector3 Divide(Vector3 a, Vector3 s) => new Vector3(s.x != 0 ? a.x / s.x : 0, s.y != 0 ? a.y / s.y : 0, s.z != 0 ? a.z / s.z : 0);

        public void Rotate(Vector3 eulers) => Rotate(eulers, Space.Self);
        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            var q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) m_LocalRotation = m_LocalRotation * q;
            else rotation = q * rotation;
        }
        public void Rotate(Vector3 axis, float angle) => Rotate(axis, angle, Space.Self);
        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            if (relativeTo == Space.Self) m_LocalRotation = m_LocalRotation * q;
            else rotation = q * rotation;
        }

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == this) return;
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            bool wasActive = gameObject.activeInHierarchy;
            m_Parent?.m_Children.Remove(this);
            m_Parent = p;
            p?.m_Children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                m_LocalScale = p == null ? scale : Divide(scale, p.lossyScale);
            }
            Engine.ParentChanged(gameObject, wasActive);
        }

        public Transform Find(string n)
        {
            Transform t = this;
            foreach (var part in n.Split('/'))
            {
                t = t.m_Children.FirstOrDefault(c => !c.m_Destroyed && c.name == part);
                if (t == null) return null;
            }
            return t;
        }

        internal IEnumerable<GameObject> SelfAndDescendants()
        {
            yield return gameObject;
            foreach (var c in m_Children.ToList())
                foreach (var g in c.SelfAndDescendants()) yield return g;
        }

        // Unity swaps a GameObject's Transform for a RectTransform when one is added.
        internal void CopyInto(Transform other)
        {
            other.m_LocalPosition = m_LocalPosition;
            other.m_LocalRotation = m_LocalRotation;
            other.m_LocalScale = m_LocalScale;
            other.m_Parent = m_Parent;
            if (m_Parent != null) m_Parent.m_Children[m_Parent.m_Children.IndexOf(this)] = other;
            foreach (var c in m_Children) { c.m_Parent = other; other.m_Children.Add(c); }
        }
    }

    /// <summary>
    /// Has no members of its own in this stub, unlike Unity's RectTransform, which adds anchors,
    /// pivot and sizeDelta.
    /// </summary>
    public class RectTransform : Transform { }
}
