// Stand-in for the Unity engine: Unity's serialization rules, used by Instantiate and JsonUtility.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Serialization
    {
        static readonly Dictionary<Tuple<Type, bool>, FieldInfo[]> cache = new Dictionary<Tuple<Type, bool>, FieldInfo[]>();
        static readonly Type[] stops = { typeof(object), typeof(ValueType), typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject), typeof(Transform) };

        internal static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
                return true;
            if (t.IsArray)
                return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
            if (t.IsGenericType)
                return t.GetGenericTypeDefinition() == typeof(List<>) && IsSerializable(t.GetGenericArguments()[0]);
            return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && t.Assembly != typeof(object).Assembly;
        }

        // engineFields: the core's own components (UnityEngine, UnityEngine.AI) keep all their state, as Unity's native ones do.
        internal static FieldInfo[] Fields(Type type, bool engineFields)
        {
            var key = Tuple.Create(type, engineFields);
            if (cache.TryGetValue(key, out FieldInfo[] fields))
                return fields;
            var list = new List<FieldInfo>();
            for (Type k = type; k != null && !stops.Contains(k); k = k.BaseType)
                list.InsertRange(0, k.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(f => !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && IsSerializable(f.FieldType)
                        && (f.IsPublic || f.IsDefined(typeof(SerializeField), false) || (engineFields && k.Assembly == typeof(Object).Assembly && (k.Namespace == "UnityEngine" || k.Namespace == "UnityEngine.AI")))));
            return cache[key] = list.ToArray();
        }

        internal static object Create(Type t)
        {
            try
            {
                return Activator.CreateInstance(t, true);
            }
            catch (MissingMethodException)
            {
                return RuntimeHelpers.GetUninitializedObject(t);
            }
        }

        internal static object Copy(object v, Dictionary<object, Object> map, int depth)
        {
            if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum || (v.GetType().IsValueType && v.GetType().Namespace == "UnityEngine"))
                return v;
            if (v is Object o)
                return map.TryGetValue(o, out Object m) ? m : o;
            if (v is Array a)
            {
                Array na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++)
                    na.SetValue(Copy(a.GetValue(i), map, depth), i);
                return na;
            }
            if (v is IList list)
            {
                var nl = (IList)Activator.CreateInstance(v.GetType());
                foreach (object item in list)
                    nl.Add(Copy(item, map, depth));
                return nl;
            }
            if (depth > 10)
                return null;
            object n = Create(v.GetType());
            CopyFields(v, n, map, false, depth + 1);
            return n;
        }

        internal static void CopyFields(object src, object dst, Dictionary<object, Object> map, bool engineFields, int depth)
        {
            foreach (FieldInfo f in Fields(src.GetType(), engineFields))
                f.SetValue(dst, Copy(f.GetValue(src), map, depth));
        }
    }

    internal static class Cloner
    {
        internal static Object Clone(Object original)
        {
            var map = new Dictionary<object, Object>(ReferenceEqualityComparer.Instance);
            if (!(original is GameObject) && !(original is Component))
            {
                Object copy = (Object)Serialization.Create(original.GetType());
                Serialization.CopyFields(original, copy, map, false, 0);
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject)
                {
                    Lifecycle.Invoke(copy, Lifecycle.Awake);
                    Lifecycle.Invoke(copy, Lifecycle.OnEnable);
                }
                return copy;
            }
            GameObject src = original as GameObject ?? ((Component)original).gameObject;
            GameObject root = Structure(src, null, map);
            root.m_Name = src.name + "(Clone)";
            root.m_Active = false;
            foreach (var pair in map.ToArray())
            {
                if (pair.Key is Behaviour b)
                    ((Behaviour)pair.Value).m_Enabled = b.m_Enabled;
                if (pair.Key is Component)
                    Serialization.CopyFields(pair.Key, pair.Value, map, true, 0);
            }
            Transform t = root.transform;
            t.position = src.transform.position;
            t.rotation = src.transform.rotation;
            root.m_Active = src.activeSelf;
            if (root.activeInHierarchy)
                Lifecycle.HierarchyActiveChanged(root, true);
            return map[original];
        }

        static GameObject Structure(GameObject src, Transform parent, Dictionary<object, Object> map)
        {
            var go = new GameObject(src.name, false) { layer = src.layer, tag = src.tag, m_Active = src.activeSelf };
            map[src] = go;
            foreach (Component c in src.components.Where(c => !c.destroyed).ToArray())
            {
                Component n = go.Attach((Component)Activator.CreateInstance(c.GetType(), true));
                map[c] = n;
                if (c is Transform st)
                {
                    var nt = (Transform)n;
                    nt.localPosition = st.localPosition;
                    nt.localRotation = st.localRotation;
                    nt.localScale = st.localScale;
                    nt.m_Parent = parent;
                    parent?.children.Add(nt);
                }
            }
            foreach (Transform child in src.transform.children.ToArray())
                Structure(child.gameObject, go.transform, map);
            return go;
        }
    }
}
