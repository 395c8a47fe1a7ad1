// Stand-in for Unity's Transform: full TRS hierarchy (local/world position, rotation, scale, matrices, parenting, lookup).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World = 0, Self = 1 }

    public class Transform : Component
    {
        internal Vector3 m_LP, m_LS = Vector3.one;
        internal Quaternion m_LR = Quaternion.identity;
        internal Transform m_Parent;
        internal readonly List<Transform> m_Kids = new();

        public Vector3 localPosition { get => m_LP; set => m_LP = value; }
        public Quaternion localRotation { get => m_LR; set => m_LR = value; }
        public Vector3 localScale { get => m_LS; set => m_LS = value; }
        public Transform parent { get => m_Parent; set => SetParent(value, true); }
        public int childCount => m_Kids.Count;
        public Transform GetChild(int index) => m_Kids[index];
        internal Transform Root { get { var t = this; while (t.m_Parent is not null) t = t.m_Parent; return t; } }

        public Vector3 position
        {
            get => m_Parent is null ? m_LP : m_Parent.TransformPoint(m_LP);
            set => m_LP = m_Parent is null ? value : m_Parent.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => m_Parent is null ? m_LR : m_Parent.rotation * m_LR;
            set => m_LR = m_Parent is null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value.x, value.y, value.z); }
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        /// <summary>
        /// This multiplies the scales axis by axis and ignores any rotation between levels. Unity
        /// derives lossyScale from the world matrix, so the two differ when a rotated child sits
        /// under a non-uniform parent scale.
        /// </summary>
        public Vector3 lossyScale => m_Parent is null ? m_LS : Vector3.Scale(m_Parent.lossyScale, m_LS);
        public Matrix4x4 localToWorldMatrix => Affine(TransformPoint);
        public Matrix4x4 worldToLocalMatrix => Affine(InverseTransformPoint);

        static Matrix4x4 Affine(Func<Vector3, Vector3> f)
        {
            Vector3 o = f(Vector3.zero), x = f(Vector3.right) - o, y = f(Vector3.up) - o, z = f(Vector3.forward) - o;
            return new Matrix4x4 { m00 = x.x, m10 = x.y, m20 = x.z, m01 = y.x, m11 = y.y, m21 = y.z, m02 = z.x, m12 = z.y, m22 = z.z, m03 = o.x, m13 = o.y, m23 = o.z, m33 = 1f };
        }

        public Vector3 TransformPoint(Vector3 position)
        {
            var v = m_LP + m_LR * Vector3.Scale(m_LS, position);
            return m_Parent is null ? v : m_Parent.TransformPoint(v);
        }
        public Vector3 InverseTransformPoint(Vector3 position)
        {
            if (m_Parent is not null) position = m_Parent.InverseTransformPoint(position);
            var v = Quaternion.Inverse(m_LR) * (position - m_LP);
            return new Vector3(Div(v.x, m_LS.x), Div(v.y, m_LS.y), Div(v.z, m_LS.z));
        }
        static float Div(float a, float b) => b == 0f ? 0f : a / b;

        public void Rotate(float xAngle, float yAngle, float zAngle) => Rotate(xAngle, yAngle, zAngle, Space.Self);
        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo)
        {
            var q = Quaternion.Euler(xAngle, yAngle, zAngle);
            if (relativeTo == Space.Self) m_LR = m_LR * q; else rotation = q * rotation;
        }
        public void SetPositionAndRotation(Vector3 position, Quaternion rotation) { this.position = position; this.rotation = rotation; }

        public void SetParent(Transform parent) => SetParent(parent, true);
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent is not null && parent.IsChildOf(this)) { Debug.LogError("Cannot parent " + name + " under its own child."); return; }
            Vector3 p = position, s = lossyScale; Quaternion r = rotation;
            m_Parent?.m_Kids.Remove(this);
            m_Parent = parent;
            parent?.m_Kids.Add(this);
            if (worldPositionStays)
            {
                position = p; rotation = r;
                if (parent is not null) { var ps = parent.lossyScale; s = new Vector3(Div(s.x, ps.x), Div(s.y, ps.y), Div(s.z, ps.z)); }
                m_LS = s;
            }
            UpdateActive();
        }

        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                Transform next = null;
                foreach (var k in t.m_Kids) if (k.m_GO.m_Name == part) { next = k; break; }
                if (next is null) return null;
                t = next;
            }
            return t;
        }
        public bool IsChildOf(Transform parent)
        {
            if (parent is null) return false;
            for (var t = this; t is not null; t = t.m_Parent) if (ReferenceEquals(t, parent)) return true;
            return false;
        }

        // Recomputes activeInHierarchy below here, sending OnEnable/OnDisable where it changed.
        internal void UpdateActive()
        {
            bool h = m_GO.m_Self && (m_Parent is null || m_Parent.m_GO.m_ActiveH);
            if (h == m_GO.m_ActiveH) return;
            m_GO.m_ActiveH = h;
            foreach (var c in m_GO.m_Comps.ToArray()) Engine.Refresh(c);
            foreach (var k in m_Kids.ToArray()) k.UpdateActive();
        }
    }
}
