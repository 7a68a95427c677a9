// Stand-in for the Unity engine: the transform hierarchy with local and world poses.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        private Transform parentT;
        private readonly List<Transform> children = new List<Transform>();
        private Vector3 localPos;
        private Quaternion localRot = Quaternion.identity;
        private Vector3 localScl = Vector3.one;

        internal Transform() { }

        internal List<Transform> Children() => new List<Transform>(children);

        internal void CopyPose(Transform t)
        {
            localPos = t.localPos;
            localRot = t.localRot;
            localScl = t.localScl;
        }

        public Vector3 localPosition { get { return localPos; } set { localPos = value; } }
        public Quaternion localRotation { get { return localRot; } set { localRot = value.normalized; } }
        public Vector3 localScale { get { return localScl; } set { localScl = value; } }

        public Vector3 position
        {
            get { return parentT == null ? localPos : parentT.TransformPoint(localPos); }
            set { localPos = parentT == null ? value : parentT.InverseTransformPoint(value); }
        }
        public Quaternion rotation
        {
            get { return parentT == null ? localRot : parentT.rotation * localRot; }
            set { localRot = (parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value).normalized; }
        }
        /// <summary>
        /// Scales multiply per axis and ignore rotations in between; Unity takes lossyScale from
        /// the world matrix, so under a rotated parent with non-uniform scale the two can differ.
        /// </summary>
        public Vector3 lossyScale => parentT == null ? localScl : Vector3.Scale(parentT.lossyScale, localScl);

        public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
        public Vector3 right { get { return rotation * Vector3.right; } set { rotation = Quaternion.FromToRotation(Vector3.right, value); } }
        public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }

        public void SetPositionAndRotation(Vector3 pos, Quaternion rot)
        {
            rotation = rot;
            position = pos;
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            var local = localPos + localRot * Vector3.Scale(localScl, p);
            return parentT == null ? local : parentT.TransformPoint(local);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var inParent = parentT == null ? p : parentT.InverseTransformPoint(p);
            return Divide(Quaternion.Inverse(localRot) * (inParent - localPos), localScl);
        }

        private static Vector3 Divide(Vector3 v, Vector3 s) =>
            new Vector3(s.x != 0f ? v.x / s.x : 0f, s.y != 0f ? v.y / s.y : 0f, s.z != 0f ? v.z / s.z : 0f);

        public Transform parent { get { return parentT; } set { SetParent(value, true); } }
        public Transform root => parentT == null ? this : parentT.root;

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == this || (p != null && p.IsChildOf(this))) return;
            if (p != null && p.destroyed) p = null;
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            bool wasActive = gameObject.activeInHierarchy;
            SetParentQuiet(p);
            if (worldPositionStays)
            {
                rotation = rot;
                position = pos;
                localScl = parentT == null ? scale : Divide(scale, parentT.lossyScale);
            }
            EngineLoop.ActiveChanged(gameObject, wasActive);
        }

        internal void SetParentQuiet(Transform p)
        {
            parentT?.children.Remove(this);
            parentT = p;
            parentT?.children.Add(this);
        }

        public bool IsChildOf(Transform p)
        {
            for (var t = this; t != null; t = t.parentT)
                if (t == p) return true;
            return false;
        }

        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                Transform next = null;
                foreach (var c in t.children)
                    if (c.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }
    }
}
