// Stand-in for Unity's Instantiate: deep-clones a GameObject hierarchy, copying the serialized fields of every
// component and remapping references that point inside the cloned hierarchy to the clones.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

#pragma warning disable SYSLIB0050 // NotSerialized is what Unity's serializer reads too
namespace UnityEngine
{
    public partial class Object
    {
        const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly engine = typeof(Object).Assembly;

        static Transform Clone(Transform root, Transform parent, bool pose, Vector3 position, Quaternion rotation)
        {
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component, Component)>();
            var copy = CloneNode(root, map, pairs);
            foreach (var (src, dst) in pairs) CopyFields(src, dst, src.GetType(), map);
            copy.gameObject.name = root.gameObject.name + "(Clone)";
            if (parent) copy.SetParentRaw(parent, false);
            if (pose) copy.SetPositionAndRotation(position, rotation);
            PlayerLoop.Changed();
            PlayerLoop.Activate(copy.gameObject);
            return copy;
        }

        static Transform CloneNode(Transform src, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var from = src.gameObject;
            var go = new GameObject(from.name) { layer = from.layer };
            go.activeSelfRaw = from.activeSelf;
            var t = go.transform;
            t.localPosition = src.localPosition; t.localRotation = src.localRotation; t.localScale = src.localScale;
            map[from] = go; map[src] = t;
            foreach (var c in from.components)
            {
                if (c is Transform) continue;
                var d = go.Attach(c.GetType());
                if (c is Behaviour b) ((Behaviour)d).enabledRaw = b.enabledRaw;
                map[c] = d; pairs.Add((c, d));
            }
            foreach (var child in src.children) CloneNode(child, map, pairs).SetParentRaw(t, false);
            return t;
        }

        // Engine-side components copy all their state; game scripts copy only what Unity serializes.
        static void CopyFields(object src, object dst, Type type, Dictionary<object, object> map)
        {
            for (var t = type; t != null && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                bool engineType = t.Assembly == engine;
                foreach (var f in t.GetFields(InstanceFields))
                {
                    if ((f.Attributes & FieldAttributes.NotSerialized) != 0) continue;
                    if (!engineType && (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), true)) || !JsonUtility.Serializable(f.FieldType, true))) continue;
                    f.SetValue(dst, Copy(f.GetValue(src), map, engineType));
                }
            }
        }

        static object Copy(object value, Dictionary<object, object> map, bool engineType)
        {
            // A null reference stays null in the clone here, whereas Unity's serializer gives a
            // script's null field of a plain serializable class a new default instance.
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out var m) ? m : o;
            var type = value.GetType();
            if (type.IsValueType || value is string || value is Delegate) return value;
            // The map makes shared and cyclic plain objects stay shared in the clone, whereas
            // Unity's serializer gives each such field its own copy unless it is marked
            // [SerializeReference].
            if (map.TryGetValue(value, out var done)) return done;
            object copy;
            if (value is Array array)
            {
                var a = Array.CreateInstance(type.GetElementType(), array.Length);
                map[value] = a;
                for (int i = 0; i < a.Length; i++) a.SetValue(Copy(array.GetValue(i), map, engineType), i);
                return a;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                map[value] = list;
                foreach (var item in (IList)value) list.Add(Copy(item, map, engineType));
                return list;
            }
            if (engineType && value is IEnumerable)
                copy = Activator.CreateInstance(type, value);
            else
            {
                copy = engineType ? RuntimeHelpers.GetUninitializedObject(type) : JsonUtility.Create(type);
                map[value] = copy;
                CopyFields(value, copy, type, map);
            }
            map[value] = copy;
            return copy;
        }
    }
}
