// Stand-in for Unity's ScriptableObject: a data asset outside the scene (no messages, never found by Find*).
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            MarkAsAsset(so);
            return so;
        }
    }
}
