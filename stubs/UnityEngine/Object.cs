// Stand-in for UnityEngine.Object: destroyed-equals-null identity, Destroy at the end of the frame, Find*, Instantiate with Unity-style field copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

#pragma warning disable SYSLIB0050 // IsNotSerialized and TypeAttributes.Serializable read Unity's serialisation markers

namespace UnityEngine
{
    public class Object
    {
        string _name;
        internal bool destroyed;

        public string name
        {
            get => this is Component c && c.go != null ? c.go.name : _name;
            set { if (this is Component c && c.go != null) c.go.name = value; else _name = value; }
        }

        public override string ToString() => name + " (" + GetType().FullName + ")";

        static bool Dead(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object x, Object y) => Dead(x) ? Dead(y) : !Dead(y) && ReferenceEquals(x, y);
        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object o) => !Dead(o);

        public static void Destroy(Object obj) { if (obj) EngineLoop.doomed.Add(obj); }
        /// <summary>
        /// Does nothing in this stub, whereas Unity keeps the target alive when a new scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static Object FindObjectOfType(Type type)
        {
            foreach (var o in InScene(type)) return o;
            return null;
        }
        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var l = new List<T>();
            foreach (var o in InScene(typeof(T))) l.Add((T)o);
            return l.ToArray();
        }

        static IEnumerable<Object> InScene(Type type)
        {
            foreach (var g in GameObject.all.ToArray())
            {
                if (!g.activeInHierarchy) continue;
                if (type.IsInstanceOfType(g)) yield return g;
                foreach (var c in g.components.ToArray())
                    if (type.IsInstanceOfType(c)) yield return c;
            }
        }

        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject g)
            {
                var tree = new List<GameObject>();
                g.Collect(tree);
                foreach (var x in tree) x.dying = true;
                foreach (var x in tree) foreach (var c in x.components.ToArray()) c.Refresh();
                foreach (var x in tree) foreach (var c in x.components.ToArray())
                    if (c is MonoBehaviour mb && mb.awoken) EngineLoop.Call(mb, "OnDestroy");
                g.transform.Link(null);
                foreach (var x in tree) { foreach (var c in x.components) c.destroyed = true; x.destroyed = true; }
            }
            else if (o is Component c)
            {
                if (c is Transform) { Debug.LogError("Destroying the transform component is not permitted."); return; }
                c.dying = true;
                c.Refresh();
                if (c is MonoBehaviour mb && mb.awoken) EngineLoop.Call(mb, "OnDestroy");
                c.go?.components.Remove(c);
                c.destroyed = true;
            }
            else o.destroyed = true;
        }

        public static Object Instantiate(Object original) => Instantiate(original, null);

        public static Object Instantiate(Object original, Transform parent)
        {
            var src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null)
            {
                var o = (Object)original.MemberwiseClone();
                o.name = original.name + "(Clone)";
                return o;
            }
            var map = new Dictionary<object, object>();
            var root = Clone(src, null, map);
            root.name = src.name + "(Clone)";
            foreach (var kv in map)
                if (kv.Key is Component c && !(c is Transform)) CopyFields(c, kv.Value, map);
            root.transform.Link(parent);
            root.asset = false;
            root.RefreshTree();
            return (Object)map[original];
        }

        static GameObject Clone(GameObject s, Transform parent, Dictionary<object, object> map)
        {
            var g = new GameObject(s.name) { asset = parent == null, layer = s.layer, tag = s.tag };
            g.active = s.activeSelf;
            map[s] = g;
            map[s.transform] = g.transform;
            g.transform.Link(parent);
            g.transform.localPosition = s.transform.localPosition;
            g.transform.localRotation = s.transform.localRotation;
            g.transform.localScale = s.transform.localScale;
            foreach (var c in s.components)
                if (!(c is Transform))
                {
                    var n = g.Attach(c.GetType());
                    if (c is Behaviour b) ((Behaviour)n).on = b.on;
                    map[c] = n;
                }
            foreach (var ch in s.transform.children) Clone(ch.gameObject, g.transform, map);
            return g;
        }

        // Serialised state as Unity copies it: fields of the game's types (not delegates, readonly or [NonSerialized]);
        // Object references inside the copied hierarchy point to the copies; arrays, List<T> and [Serializable] classes are copied.
        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            // Private fields are copied here whether or not they carry [SerializeField], while
            // Unity copies only public fields and those marked [SerializeField].
            for (var t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsNotSerialized && Copyable(f.FieldType))
                        f.SetValue(to, CopyValue(f.GetValue(from), map));
        }

        static bool Copyable(Type t)
        {
            if (t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && Copyable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Copyable(t.GetGenericArguments()[0]);
            return t.IsClass && !typeof(Delegate).IsAssignableFrom(t) && (t.Attributes & TypeAttributes.Serializable) != 0
                && !(t.Namespace ?? "").StartsWith("System");
        }

        static object CopyValue(object v, Dictionary<object, object> map)
        {
            if (v == null || v is string || v.GetType().IsValueType) return v;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            if (v is Array a)
            {
                var n = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) n.SetValue(CopyValue(a.GetValue(i), map), i);
                return n;
            }
            var t = v.GetType();
            if (v is IList l && t.IsGenericType)
            {
                var n = (IList)Activator.CreateInstance(t);
                foreach (var x in l) n.Add(CopyValue(x, map));
                return n;
            }
            var k = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            var c = k != null ? k.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
            CopyFields(v, c, map);
            return c;
        }
    }
}
