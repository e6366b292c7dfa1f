// Stand-in for Unity's GameObject: components, activation (with OnEnable/OnDisable propagation), layer and tag.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere = 0, Cube = 3 }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfRaw = true;
        readonly Transform t;

        public GameObject(string name)
        {
            this.name = name;
            t = (Transform)Attach(typeof(Transform));
            PlayerLoop.AddGameObject(this);
        }

        public Transform transform => t;
        public int layer { get; set; }
        public bool activeSelf => activeSelfRaw;
        public bool activeInHierarchy => activeSelfRaw && !destroyed && (t.parentRaw == null || t.parentRaw.go.activeInHierarchy);

        // A cube of 1 m: MeshFilter with a unit cube mesh, MeshRenderer and BoxCollider.
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            // The type only sets the name in this stub: every primitive, Sphere included, gets the
            // cube mesh and a BoxCollider, while Unity gives a Sphere a sphere mesh and a
            // SphereCollider.
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = Mesh.Cube;
            go.AddComponent<MeshRenderer>().sharedMaterial = DefaultMaterial;
            go.AddComponent<BoxCollider>();
            return go;
        }

        static Material defaultMaterial;
        static Material DefaultMaterial => defaultMaterial ? defaultMaterial : defaultMaterial = new Material(Shader.Find("Universal Render Pipeline/Lit")) { name = "Default-Material" };

        // Awake and OnEnable run before this returns when the GameObject is active (deferred while it is
        // inactive, or while a scene is being loaded).
        public T AddComponent<T>() where T : Component
        {
            foreach (RequireComponent r in Attribute.GetCustomAttributes(typeof(T), typeof(RequireComponent), true))
                if (FindComponent(r.m_Type0) == null) PlayerLoop.Wake(Attach(r.m_Type0));
            var c = (T)Attach(typeof(T));
            PlayerLoop.Wake(c);
            return c;
        }

        internal Component Attach(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            c.isAsset = isAsset;
            components.Add(c);
            PlayerLoop.AddComponent(c);
            PlayerLoop.Changed();
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components) if (c is T found) return found;
            return default;
        }

        Component FindComponent(Type type)
        {
            foreach (var c in components) if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T GetComponentInChildren<T>()
        {
            var all = GetComponentsInChildren<T>();
            return all.Length > 0 ? all[0] : default;
        }

        // Depth first from this object; inactive objects only with includeInactive.
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            if (includeInactive || activeInHierarchy) Collect(t, includeInactive, found);
            return found.ToArray();
        }

        static void Collect<T>(Transform node, bool includeInactive, List<T> found)
        {
            foreach (var c in node.go.components) if (c is T match) found.Add(match);
            foreach (var child in node.children)
                if (includeInactive || child.go.activeSelfRaw) Collect(child, includeInactive, found);
        }

        public T GetComponentInParent<T>()
        {
            for (var node = t; node != null; node = node.parentRaw)
            {
                if (!node.go.activeInHierarchy) continue;
                foreach (var c in node.go.components) if (c is T found) return found;
            }
            return default;
        }

        public void SetActive(bool value)
        {
            if (activeSelfRaw == value) return;
            bool was = activeInHierarchy;
            activeSelfRaw = value;
            PlayerLoop.Changed();
            if (was && !value) PlayerLoop.Deactivate(this);
            if (value && activeInHierarchy) PlayerLoop.Activate(this);
        }

        // OnDisable on the whole hierarchy, then OnDestroy; all of it is gone afterwards.
        internal void DestroyNow()
        {
            if (destroyed) return;
            if (activeInHierarchy) PlayerLoop.Deactivate(this);
            var nodes = t.GetComponentsInChildren<Transform>(true);
            foreach (var node in nodes)
                foreach (var c in node.go.components.ToArray())
                    if (c.awoken && !c.destroyed) { c.awoken = false; PlayerLoop.Send(c, PlayerLoop.Messages.Of(c.GetType()).onDestroy); }
            if (t.parentRaw != null) t.parentRaw.children.Remove(t);
            t.parentRaw = null;
            foreach (var node in nodes)
            {
                foreach (var c in node.go.components) { c.destroyed = true; if (c is MonoBehaviour mb) mb.StopAllCoroutines(); }
                node.go.destroyed = true;
            }
            PlayerLoop.Changed();
        }
    }
}
