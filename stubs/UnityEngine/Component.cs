// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour: lifecycle by method name, Invoke by name, coroutines.
using System;
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject go;
        internal bool dying;

        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        public string tag { get => go.tag; set => go.tag = value; }
        /// <summary>
        /// This stub compares plain strings, so an undefined tag just gives false, where Unity also
        /// logs an error.
        /// </summary>
        public bool CompareTag(string tag) => go.tag == tag;
        public T GetComponent<T>() => go.GetComponent<T>();
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>();

        internal virtual void Refresh() { }
    }

    public class Behaviour : Component
    {
        internal bool on = true, live;

        public bool enabled
        {
            get => on;
            set { if (on == value) return; on = value; Refresh(); }
        }

        public bool isActiveAndEnabled => live;

        internal override void Refresh()
        {
            bool now = on && !dying && go != null && go.activeInHierarchy;
            if (now == live) return;
            live = now;
            Changed();
        }

        internal virtual void Changed() { }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, startQueued;

        internal override void Refresh()
        {
            if (go == null) return;
            bool act = !dying && go.activeInHierarchy;
            if (act && !awoken)
            {
                awoken = true;
                EngineLoop.Call(this, "Awake");
            }
            if (!act) StopAllCoroutines();
            base.Refresh();
        }

        internal override void Changed()
        {
            if (!live) { EngineLoop.Call(this, "OnDisable"); return; }
            EngineLoop.Call(this, "OnEnable");
            if (!started && !startQueued) { startQueued = true; EngineLoop.starts.Add(this); }
        }

        public void Invoke(string methodName, float time) => EngineLoop.AddInvoke(this, methodName, time, 0);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => EngineLoop.AddInvoke(this, methodName, time, repeatRate);

        public void CancelInvoke(string methodName)
        {
            foreach (var i in EngineLoop.invokes) if (i.target == this && i.name == methodName) i.cancelled = true;
        }

        public bool IsInvoking(string methodName)
        {
            foreach (var i in EngineLoop.invokes) if (i.target == this && i.name == methodName && !i.cancelled) return true;
            return false;
        }

        public Coroutine StartCoroutine(IEnumerator routine) => EngineLoop.StartRoutine(this, routine, null);
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);

        public Coroutine StartCoroutine(string methodName, object value)
        {
            var t = GetType();
            var m = value == null ? EngineLoop.Method(t, methodName, 0) ?? EngineLoop.Method(t, methodName, 1)
                                  : EngineLoop.Method(t, methodName, 1) ?? EngineLoop.Method(t, methodName, 0);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            var e = (IEnumerator)EngineLoop.Invoke(this, m, m.GetParameters().Length == 1 ? new[] { value } : new object[0]);
            return e == null ? null : EngineLoop.StartRoutine(this, e, methodName);
        }

        public void StopCoroutine(Coroutine routine) { if (routine != null && routine.owner == this) routine.done = true; }

        public void StopCoroutine(string methodName)
        {
            foreach (var c in EngineLoop.coroutines) if (c.owner == this && c.method == methodName) c.done = true;
        }

        public void StopAllCoroutines()
        {
            foreach (var c in EngineLoop.coroutines) if (c.owner == this) c.done = true;
        }
    }
}
