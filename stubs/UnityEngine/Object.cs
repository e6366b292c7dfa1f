// Stand-in for Unity's Object: Unity null semantics, identity equality, deferred Destroy, Find* and Instantiate.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum HideFlags { DontSave = 52 }
    public enum FindObjectsInactive { Include = 1 }
    public enum FindObjectsSortMode { None = 0 }

    public partial class Object
    {
        static int nextId;
        readonly int id = ++nextId;
        string objectName = "";
        internal bool destroyed, pendingDestroy, isAsset;

        /// <summary>
        /// Still readable after destruction in this stub, while Unity throws
        /// MissingReferenceException for a destroyed object.
        /// </summary>
        public virtual string name { get => objectName; set => objectName = value; }
        public HideFlags hideFlags { get; set; }

        static bool Alive(Object o) => (object)o != null && !o.destroyed;
        public static implicit operator bool(Object o) => Alive(o);
        public static bool operator ==(Object a, Object b)
        {
            if ((object)a == null) return !Alive(b);
            if ((object)b == null) return !Alive(a);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !Alive(this);
        public override int GetHashCode() => id;
        public override string ToString() => (destroyed ? "null" : name) + " (" + GetType().FullName + ")";

        // Destruction waits until the end of the frame (after LateUpdate and OnGUI).
        public static void Destroy(Object obj)
        {
            if (!Alive(obj) || obj.pendingDestroy) return;
            obj.pendingDestroy = true;
            PlayerLoop.pendingDestroys.Add(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            // Assets are destroyed too in this stub, while Unity refuses that with an error unless
            // allowDestroyingAssets is passed.
            if (!Alive(obj)) return;
            if (obj is GameObject go) go.DestroyNow();
            else if (obj is Component c) c.DestroyNow();
            else obj.destroyed = true;
        }

        // Stand-in only: the object (a GameObject with its whole hierarchy, or an asset) lives outside the scene,
        // like a prefab or an asset file: it gets no messages and Find* never returns it.
        public static void MarkAsAsset(Object o)
        {
            o.isAsset = true;
            if (!(o is GameObject go)) return;
            foreach (var t in go.transform.GetComponentsInChildren<Transform>(true))
            {
                t.gameObject.isAsset = true;
                foreach (var comp in t.gameObject.components) { comp.isAsset = true; if (comp is MonoBehaviour mb) mb.StopAllCoroutines(); }
            }
            PlayerLoop.Changed();
        }

        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            var clone = Clone(original.transform, parent, false, Vector3.zero, Quaternion.identity);
            return clone.gameObject;
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            Transform root = original is GameObject g ? g.transform : ((Component)(Object)original).transform;
            var clone = Clone(root, null, true, position, rotation);
            if (original is GameObject) return (T)(Object)clone.gameObject;
            return (T)(Object)clone.gameObject.components[root.gameObject.components.IndexOf((Component)(Object)original)];
        }

        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive) where T : Object =>
            PlayerLoop.Find<T>(findObjectsInactive == FindObjectsInactive.Include);

        /// <summary>
        /// sortMode is ignored in this stub, while Unity sorts the result by instance ID when asked
        /// for FindObjectsSortMode.InstanceID.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => PlayerLoop.Find<T>(false);

        public static T FindFirstObjectByType<T>() where T : Object
        {
            var all = PlayerLoop.Find<T>(false);
            return all.Length > 0 ? all[0] : null;
        }
    }
}
