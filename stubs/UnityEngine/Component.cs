// Stand-in for Unity's Component, Behaviour and MonoBehaviour: a part of a GameObject, its enabled state and coroutines.
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject go;
        internal int guiDepth;
        internal bool awoken, enableCalled, startCalled;

        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public override string name { get => go.name; set => go.name = value; }
        internal virtual bool Enabled => true;

        public T GetComponent<T>() => go.GetComponent<T>();
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();

        // OnDisable (if enabled and active), then OnDestroy (if awoken); coroutines stop.
        internal void DestroyNow()
        {
            if (destroyed) return;
            PlayerLoop.Disable(this);
            if (this is MonoBehaviour mb) mb.StopAllCoroutines();
            if (awoken) PlayerLoop.Send(this, PlayerLoop.Messages.Of(GetType()).onDestroy);
            go.components.Remove(this);
            destroyed = true;
            PlayerLoop.Changed();
        }
    }

    public class Behaviour : Component
    {
        internal bool enabledRaw = true;
        internal override bool Enabled => enabledRaw;

        // OnEnable/OnDisable follow at once for an awoken behaviour on an active GameObject.
        public bool enabled
        {
            get => enabledRaw;
            set
            {
                if (enabledRaw == value) return;
                enabledRaw = value;
                if (!awoken || destroyed) return;
                if (value) PlayerLoop.Enable(this); else PlayerLoop.Disable(this);
            }
        }

        public bool isActiveAndEnabled => enabledRaw && !destroyed && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        // Runs the routine up to its first yield at once; fails on an inactive GameObject, as Unity.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!go.activeInHierarchy || isAsset)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine);
            PlayerLoop.coroutines.Add(c);
            c.Resume();
            return c;
        }

        // The iterator is dropped, not disposed.
        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.owner == this) routine.done = true;
        }

        public void StopAllCoroutines()
        {
            foreach (var c in PlayerLoop.coroutines) if (c.owner == this) c.done = true;
        }
    }
}
