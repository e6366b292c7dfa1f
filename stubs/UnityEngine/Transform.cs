// Stand-in for Unity's Transform: local pose, parent/child hierarchy and the world-space math composed through it.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World = 0 }

    public class Transform : Component
    {
        internal Transform parentRaw;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Vector3 position
        {
            get => parentRaw == null ? localPosition : parentRaw.TransformPoint(localPosition);
            set => localPosition = parentRaw == null ? value : parentRaw.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentRaw == null ? localRotation : parentRaw.rotation * localRotation;
            set => localRotation = parentRaw == null ? value : Quaternion.Inverse(parentRaw.rotation) * value;
        }

        public Vector3 lossyScale => parentRaw == null ? localScale : Vector3.Scale(parentRaw.lossyScale, localScale);
        /// <summary>
        /// These are read-only here, as are forward, up, right and parent; in Unity all of them can
        /// be set.
        /// </summary>
        public Vector3 eulerAngles => rotation.eulerAngles;
        public Vector3 localEulerAngles => localRotation.eulerAngles;
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;

        public Vector3 TransformPoint(Vector3 p)
        {
            var w = localRotation * Vector3.Scale(localScale, p) + localPosition;
            return parentRaw == null ? w : parentRaw.TransformPoint(w);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var local = parentRaw == null ? p : parentRaw.InverseTransformPoint(p);
            return Divide(Quaternion.Inverse(localRotation) * (local - localPosition), localScale);
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                var m = Matrix4x4.TRS(localPosition, localRotation, localScale);
                return parentRaw == null ? m : parentRaw.localToWorldMatrix * m;
            }
        }

        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        static Vector3 Divide(Vector3 v, Vector3 s) =>
            new Vector3(s.x == 0 ? 0 : v.x / s.x, s.y == 0 ? 0 : v.y / s.y, s.z == 0 ? 0 : v.z / s.z);

        public Transform parent => parentRaw;

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentRaw) return;
            bool was = go.activeInHierarchy;
            SetParentRaw(p, worldPositionStays);
            PlayerLoop.Changed();
            if (was && !go.activeInHierarchy) PlayerLoop.Deactivate(go);
            if (!was && go.activeInHierarchy) PlayerLoop.Activate(go);
        }

        internal void SetParentRaw(Transform p, bool worldPositionStays)
        {
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            parentRaw?.children.Remove(this);
            parentRaw = p;
            p?.children.Add(this);
            if (!worldPositionStays) return;
            rotation = rot;
            position = pos;
            localScale = p == null ? scale : Divide(scale, p.lossyScale);
        }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.rotation = rotation;
            this.position = position;
        }

        // Path of child names separated by '/'; inactive children count; real null when nothing matches.
        public Transform Find(string path)
        {
            var node = this;
            foreach (var part in path.Split('/'))
            {
                Transform next = null;
                foreach (var child in node.children) if (child.go.name == part) { next = child; break; }
                if (next == null) return null;
                node = next;
            }
            return node;
        }

        public bool IsChildOf(Transform p)
        {
            for (var node = this; node != null; node = node.parentRaw) if (node == p) return true;
            return false;
        }

        // Only world-space rotation is used.
        public void Rotate(Vector3 eulers, Space relativeTo) => rotation = Quaternion.Euler(eulers) * rotation;

        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo) =>
            Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo);
    }
}
