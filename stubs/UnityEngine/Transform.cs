// Stand-in for Unity's Transform: a position, rotation and scale under an optional parent.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        Transform m_parent;
        readonly List<Transform> m_children = new List<Transform>();

        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        /// <summary>Setting the parent keeps the world position, rotation and scale.</summary>
        public Transform parent
        {
            get { return m_parent; }
            set { SetParent(value, true); }
        }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 position = this.position;
            Quaternion rotation = this.rotation;
            Vector3 scale = lossyScale;
            if (m_parent != null)
            {
                m_parent.m_children.Remove(this);
            }
            m_parent = newParent;
            if (m_parent != null)
            {
                m_parent.m_children.Add(this);
            }
            if (worldPositionStays)
            {
                this.position = position;
                this.rotation = rotation;
                Vector3 parentScale = m_parent == null ? Vector3.one : m_parent.lossyScale;
                localScale = new Vector3(scale.x / parentScale.x, scale.y / parentScale.y, scale.z / parentScale.z);
            }
            Host.Refresh(gameObject);
        }

        public int childCount
        {
            get { return m_children.Count; }
        }

        public Transform GetChild(int index)
        {
            // An index out of range throws the list's ArgumentOutOfRangeException in this stub,
            // whereas Unity throws a UnityException saying the child is out of bounds.
            return m_children[index];
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(localPosition, localRotation, localScale);
                return m_parent == null ? local : m_parent.localToWorldMatrix * local;
            }
        }

        public Matrix4x4 worldToLocalMatrix
        {
            get { return localToWorldMatrix.inverse; }
        }

        public Vector3 position
        {
            get { return localToWorldMatrix.MultiplyPoint3x4(Vector3.zero); }
            set { localPosition = m_parent == null ? value : m_parent.worldToLocalMatrix.MultiplyPoint3x4(value); }
        }

        public Quaternion rotation
        {
            get { return m_parent == null ? localRotation : m_parent.rotation * localRotation; }
            set { localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
        }

        public Vector3 lossyScale
        {
            get
            {
                // Scales are multiplied axis by axis with no regard to rotation, so this matches
                // Unity only when every parent's scale is uniform or its axes stay aligned.
                Vector3 parentScale = m_parent == null ? Vector3.one : m_parent.lossyScale;
                return new Vector3(localScale.x * parentScale.x, localScale.y * parentScale.y, localScale.z * parentScale.z);
            }
        }

        /// <summary>Moves along the object's own axes, as Unity's default Space.Self does.</summary>
        public void Translate(Vector3 translation)
        {
            position += rotation * translation;
        }
    }
}
