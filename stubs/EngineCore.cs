// Stand-in for the Unity engine's scene graph (UnityEngine): objects, game objects, components, transforms,
// behaviours with their messages, coroutines, Invoke, SendMessage, Find, Instantiate and Destroy. It runs
// in-process with no rendering; the frame loop is in EngineLoop.cs and is stepped by EngineHost.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        readonly int id = ++nextId;
        internal bool destroyed, destroyPending;
        string _name = "";

        public virtual string name { get => _name; set => _name = value; }

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object o) => o is Object u ? this == u : o == null && destroyed;
        public override int GetHashCode() => id;
        public override string ToString() => name + " (" + GetType().Name + ")";

        /// <summary>Destruction happens at the end of the frame, as in Unity.</summary>
        public static void Destroy(Object obj)
        {
            if (IsNull(obj)) return;
            if (obj is Transform) { Debug.LogError("Can't destroy Transform component of '" + obj.name + "'."); return; }
            if (obj.destroyPending) return;
            obj.destroyPending = true;
            EngineLoop.pendingDestroys.Add(obj);
        }
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false)
        {
            if (IsNull(obj)) return;
            // This call has no Transform check in this stub, so a Transform passed here is removed
            // from its object's component list. Unity refuses to destroy a Transform with either
            // Destroy or DestroyImmediate and logs an error.
            if (obj is GameObject go) go.DestroyNow();
            else if (obj is Component c) c.DestroyNow();
            else obj.destroyed = true;
        }
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target is Component c ? c.gameObject : target as GameObject;
            if (go != null) go.transform.root.gameObject.dontDestroyOnLoad = true;
        }

        /// <summary>
        /// Only a GameObject or a Component can be copied in this stub, and anything else throws
        /// ArgumentException inside Cloner.Clone. Unity's Instantiate also copies assets such as
        /// materials.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null);

        public static T FindObjectOfType<T>(bool includeInactive = false) where T : Object =>
            FindObjectsOfType<T>(includeInactive).FirstOrDefault();
        public static T[] FindObjectsOfType<T>(bool includeInactive = false) where T : Object
        {
            var list = new List<T>();
            foreach (GameObject go in EngineLoop.AllSceneObjects())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (typeof(T) == typeof(GameObject)) { list.Add(go as T); continue; }
                foreach (Component c in go.components) if (c is T t && !c.destroyed) list.Add(t);
            }
            return list.ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        internal bool isAsset;
        internal bool dontDestroyOnLoad;

        public int layer;
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] components) : this(name, components.Contains(typeof(RectTransform)))
        {
            foreach (Type t in components) if (t != typeof(Transform) && t != typeof(RectTransform)) AddComponent(t);
        }
        internal GameObject(string name, bool rect, bool asset = false)
        {
            this.name = name;
            isAsset = asset;
            Transform tr = rect ? new RectTransform() : new Transform();
            tr.go = this;
            components.Add(tr);
            if (!asset) EngineLoop.roots.Add(this);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeSelf => activeSelfValue;
        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || !activeSelfValue) return false;
                Transform p = transform.parent;
                return p == null ? !isAsset : p.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (activeSelfValue == value) return;
            bool was = activeInHierarchy;
            activeSelfValue = value;
            if (was != activeInHierarchy) EngineLoop.ActivationChanged(this, !was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform)) return transform;
            if (typeof(RectTransform).IsAssignableFrom(type) || typeof(UI.Graphic).IsAssignableFrom(type)) EnsureRectTransform();
            if (type == typeof(RectTransform)) return transform;
            Component c = AddComponentRaw(type);
            EngineLoop.ComponentAdded(c);
            return c;
        }
        internal Component AddComponentRaw(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            components.Add(c);
            if (c is MonoBehaviour mb) EngineLoop.behaviours.Add(mb);
            return c;
        }
        internal void EnsureRectTransform()
        {
            if (transform is RectTransform) return;
            Transform old = transform;
            var rt = new RectTransform { go = this };
            rt.localPositionValue = old.localPositionValue; rt.localEulerValue = old.localEulerValue; rt.localScaleValue = old.localScaleValue;
            rt.children.AddRange(old.children);
            foreach (Transform ch in rt.children) ch.parentValue = rt;
            rt.parentValue = old.parentValue;
            if (old.parentValue != null) old.parentValue.children[old.parentValue.children.IndexOf(old)] = rt;
            components[0] = rt;
            old.destroyed = true;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed && c is T).Cast<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            if (includeInactive || activeInHierarchy || isAssetHierarchy) Collect(this, includeInactive, list);
            return list.ToArray();
        }
        static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !go.activeSelfValue) return;
            foreach (Component c in go.components) if (c is T t && !c.destroyed) list.Add(t);
            foreach (Transform ch in go.transform.children.ToArray()) Collect(ch.gameObject, includeInactive, list);
        }
        internal bool isAssetHierarchy => transform.root.gameObject.isAsset;
        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy && !isAssetHierarchy) continue;
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        public void SendMessage(string methodName, object value = null)
        {
            bool received = false;
            if (activeInHierarchy)
            {
                foreach (MonoBehaviour mb in components.OfType<MonoBehaviour>().ToArray())
                {
                    MethodInfo m = Messages.FindForSend(mb.GetType(), methodName, value);
                    if (m == null || mb.destroyed) continue;
                    received = true;
                    Messages.Call(mb, m, m.GetParameters().Length == 0 ? null : new[] { value });
                }
            }
            if (!received)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            bool fromRoot = name.StartsWith("/");
            string[] parts = name.Trim('/').Split('/');
            foreach (GameObject go in EngineLoop.AllSceneObjects())
            {
                if (!go.activeInHierarchy || go.name != parts[parts.Length - 1]) continue;
                Transform t = go.transform;
                bool ok = true;
                for (int i = parts.Length - 2; i >= 0 && ok; i--) { t = t.parent; ok = t != null && t.name == parts[i]; }
                if (ok && fromRoot && t.parent != null) ok = false;
                if (ok) return go;
            }
            return null;
        }

        internal void DestroyNow()
        {
            if (destroyed) return;
            if (activeInHierarchy) EngineLoop.ActivationChanged(this, false);
            foreach (Transform ch in transform.children.ToArray()) ch.gameObject.DestroyNow();
            foreach (Component c in components.ToArray()) if (c is MonoBehaviour mb) EngineLoop.CallDestroy(mb);
            Transform p = transform.parent;
            if (p != null) p.children.Remove(transform);
            EngineLoop.roots.Remove(this);
            foreach (Component c in components) { c.destroyed = true; if (c is MonoBehaviour mb) EngineLoop.behaviours.Remove(mb); }
            destroyed = true;
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public override string name { get => go.name; set => go.name = value; }
        public string tag { get => go.tag; set => go.tag = value; }
        public T GetComponent<T>() => go.GetComponent<T>();
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => go.GetComponentInParent<T>(includeInactive);
        public void SendMessage(string methodName, object value = null) => go.SendMessage(methodName, value);

        internal void DestroyNow()
        {
            if (destroyed) return;
            if (this is Behaviour b && b.enabledValue && go.activeInHierarchy && this is MonoBehaviour m) EngineLoop.CallDisable(m);
            if (this is MonoBehaviour mb) { EngineLoop.CallDestroy(mb); EngineLoop.behaviours.Remove(mb); }
            go.components.Remove(this);
            destroyed = true;
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal Vector3 localPositionValue, localEulerValue, localScaleValue = Vector3.one;
        internal Transform parentValue;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get => localPositionValue; set => localPositionValue = value; }
        public Vector3 localScale { get => localScaleValue; set => localScaleValue = value; }
        public Vector3 localEulerAngles { get => localEulerValue; set => localEulerValue = value; }
        public Quaternion localRotation { get => Quaternion.Euler(localEulerValue); set => localEulerValue = value.eulerAngles; }
        public Quaternion rotation
        {
            get => parentValue == null ? localRotation : parentValue.rotation * localRotation;
            set => localRotation = parentValue == null ? value : Quaternion.Inverse(parentValue.rotation) * value;
        }
        public Vector3 lossyScale => parentValue == null ? localScaleValue : Vector3.Scale(parentValue.lossyScale, localScaleValue);
        public Vector3 position
        {
            get => parentValue == null ? localPositionValue : parentValue.TransformPoint(localPositionValue);
            set => localPositionValue = parentValue == null ? value : parentValue.InverseTransformPoint(value);
        }
        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 v = Quaternion.Inverse(rotation) * (p - position), s = lossyScale;
            return new Vector3(Div(v.x, s.x), Div(v.y, s.y), Div(v.z, s.z));
        }
        static float Div(float a, float b) => b == 0 ? 0 : a / b;

        public Transform parent { get => parentValue; set => SetParent(value, true); }
        public Transform root { get { Transform t = this; while (t.parentValue != null) t = t.parentValue; return t; } }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentValue) return;
            Vector3 pos = position, scale = lossyScale; Quaternion rot = rotation;
            bool was = go.activeInHierarchy;
            if (parentValue != null) parentValue.children.Remove(this); else EngineLoop.roots.Remove(go);
            parentValue = p;
            if (p != null) p.children.Add(this);
            else if (!go.isAsset) EngineLoop.roots.Add(go);
            if (worldPositionStays)
            {
                position = pos; rotation = rot;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                localScaleValue = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            if (was != go.activeInHierarchy) EngineLoop.ActivationChanged(go, !was);
        }
        /// <summary>
        /// Root objects are left in place by this method and by SetAsFirstSibling, while Unity also
        /// reorders root objects within their scene.
        /// </summary>
        public void SetAsLastSibling() { if (parentValue != null) { parentValue.children.Remove(this); parentValue.children.Add(this); } }
        public void SetAsFirstSibling() { if (parentValue != null) { parentValue.children.Remove(this); parentValue.children.Insert(0, this); } }
        public int GetSiblingIndex() => parentValue == null ? EngineLoop.roots.IndexOf(go) : parentValue.children.IndexOf(this);
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                t = t.children.FirstOrDefault(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta = new Vector2(100, 100);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f);
        /// <summary>The stand-in anchors every rect at its parent's pivot, so this is localPosition's x and y.</summary>
        public Vector2 anchoredPosition
        {
            get => new Vector2(localPositionValue.x, localPositionValue.y);
            set => localPositionValue = new Vector3(value.x, value.y, localPositionValue.z);
        }
        /// <summary>The rect in world units (rotation ignored).</summary>
        internal Rect WorldRect()
        {
            Vector3 s = lossyScale, p = position;
            float w = Math.Abs(sizeDelta.x * s.x), h = Math.Abs(sizeDelta.y * s.y);
            return new Rect(p.x - pivot.x * w, p.y - pivot.y * h, w, h);
        }
    }

    public class Behaviour : Component
    {
        internal bool enabledValue = true;
        public bool enabled
        {
            get => enabledValue;
            set
            {
                if (enabledValue == value) return;
                enabledValue = value;
                if (this is MonoBehaviour mb && go.activeInHierarchy && mb.awakened)
                {
                    if (value) EngineLoop.CallEnable(mb); else EngineLoop.CallDisable(mb);
                }
            }
        }
        public bool isActiveAndEnabled => enabledValue && !destroyed && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awakened, started, startPending;

        public Coroutine StartCoroutine(IEnumerator routine) => Coroutines.Start(this, routine, null);
        public Coroutine StartCoroutine(string methodName) => Coroutines.Start(this, Messages.Call(this, Messages.Find(GetType(), methodName, 0), null) as IEnumerator, methodName);
        public void StopCoroutine(string methodName) => Coroutines.Stop(this, c => c.methodName == methodName);
        /// <summary>As in Unity, pending Invoke calls are not coroutines and go on.</summary>
        public void StopAllCoroutines() => Coroutines.Stop(this, c => c.methodName == null || !c.methodName.StartsWith(InvokeTag));

        /// <summary>Marks the name of the coroutine that waits out an Invoke.</summary>
        const string InvokeTag = "\0invoke:";
        public void Invoke(string methodName, float time) => Coroutines.Start(this, InvokeLater(methodName, time), InvokeTag + methodName);
        IEnumerator InvokeLater(string methodName, float time)
        {
            yield return new WaitForSeconds(time);
            MethodInfo m = Messages.Find(GetType(), methodName, 0);
            if (m == null) Debug.LogError("Trying to Invoke method: " + GetType().Name + "." + methodName + " couldn't be called.");
            else if (enabledValue) Messages.Call(this, m, null);
        }
    }

    /// <summary>Finds and calls message methods (Awake, Update, ...) by name, as Unity does.</summary>
    internal static class Messages
    {
        static readonly Dictionary<(Type, string, int), MethodInfo> cache = new Dictionary<(Type, string, int), MethodInfo>();
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>The most derived declaration wins, private ones and those of base classes included.</summary>
        internal static MethodInfo Find(Type type, string name, int paramCount)
        {
            var key = (type, name, paramCount);
            if (cache.TryGetValue(key, out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                found = t.GetMethods(Flags).FirstOrDefault(m => m.Name == name && m.GetParameters().Length == paramCount && !m.IsGenericMethodDefinition);
                if (found != null) break;
            }
            cache[key] = found;
            return found;
        }
        internal static MethodInfo FindForSend(Type type, string name, object value)
        {
            MethodInfo m = Find(type, name, 1);
            if (m != null)
            {
                Type p = m.GetParameters()[0].ParameterType;
                if (value == null ? !p.IsValueType : p.IsInstanceOfType(value)) return m;
            }
            return Find(type, name, 0);
        }
        internal static object Call(MonoBehaviour target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
            return null;
        }
        internal static object Send(MonoBehaviour target, string name, params object[] args)
        {
            MethodInfo m = Find(target.GetType(), name, args.Length);
            return m == null ? null : Call(target, m, args.Length == 0 ? null : args);
        }
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string methodName;
        internal bool done;
        internal object waitingOn;
        internal float resumeAt;
        internal int yieldFrame;
    }

    internal static class Coroutines
    {
        internal static readonly List<Coroutine> running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var c = new Coroutine { owner = owner, routine = routine, methodName = methodName };
            if (routine == null || !owner.gameObject.activeInHierarchy)
            {
                if (routine != null) Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                c.done = true;
                return c;
            }
            running.Add(c);
            Advance(c);
            return c;
        }

        internal static void Stop(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (Coroutine c in running.ToArray())
                if (c.owner == (object)owner && !c.done && which(c)) { c.done = true; running.Remove(c); }
        }

        internal static void StopAllOf(MonoBehaviour owner) => Stop(owner, c => true);

        static void Advance(Coroutine c)
        {
            bool more;
            try { more = c.routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            if (!more || c.done) { c.done = true; running.Remove(c); return; }
            object y = c.routine.Current;
            c.yieldFrame = Time.frameCount;
            c.waitingOn = y;
            if (y is WaitForSeconds w) c.resumeAt = Time.time + w.seconds;
            else if (y is IEnumerator nested && !(y is CustomYieldInstruction)) c.waitingOn = Start(c.owner, nested, null);
        }

        static bool Ready(Coroutine c, bool endOfFrame)
        {
            object y = c.waitingOn;
            if (y is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            if (y is WaitForSeconds) return Time.time >= c.resumeAt - 1e-5f && Time.frameCount > c.yieldFrame;
            if (y is Coroutine nested) return nested.done;
            if (y is CustomYieldInstruction cy) return !cy.keepWaiting;
            return Time.frameCount > c.yieldFrame;
        }

        internal static void Tick(bool endOfFrame)
        {
            foreach (Coroutine c in running.ToArray())
            {
                if (c.done || c.owner.destroyed) continue;
                if (Ready(c, endOfFrame)) Advance(c);
            }
        }

        internal static void Clear() => running.Clear();
    }

    /// <summary>Deep copy of a hierarchy for Instantiate: references inside the original point inside the copy.</summary>
    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent)
        {
            GameObject src = original is Component oc ? oc.gameObject : original as GameObject;
            if (src == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<Object, Object>();
            GameObject clone = CloneTree(src, map);
            foreach (var pair in map.ToArray())
                if (pair.Key is Component c && !(c is Transform)) CopyFields(c, (Component)pair.Value, map);
            clone.name = src.name + "(Clone)";
            if (parent != null) { clone.transform.parentValue = parent; parent.children.Add(clone.transform); }
            else EngineLoop.roots.Add(clone);
            if (clone.activeInHierarchy) EngineLoop.ActivationChanged(clone, true);
            return map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, src.transform is RectTransform, true) { layer = src.layer, tag = src.tag, activeSelfValue = src.activeSelfValue };
            map[src] = go;
            Transform st = src.transform, gt = go.transform;
            gt.localPositionValue = st.localPositionValue; gt.localEulerValue = st.localEulerValue; gt.localScaleValue = st.localScaleValue;
            if (st is RectTransform sr && gt is RectTransform gr)
            { gr.sizeDelta = sr.sizeDelta; gr.pivot = sr.pivot; gr.anchorMin = sr.anchorMin; gr.anchorMax = sr.anchorMax; }
            map[st] = gt;
            foreach (Component c in src.components)
                if (!(c is Transform) && !c.destroyed) map[c] = go.AddComponentRaw(c.GetType());
            foreach (Transform ch in st.children)
            {
                GameObject cc = CloneTree(ch.gameObject, map);
                cc.transform.parentValue = gt;
                gt.children.Add(cc.transform);
            }
            go.isAsset = false;
            return go;
        }

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            if (from is Behaviour b) ((Behaviour)to).enabledValue = b.enabledValue;
            for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                bool engine = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute)) || f.IsInitOnly && !engine) continue;
                    if (!engine && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    // UnityEvent fields are skipped, so the clone keeps the event made by its own
                    // initializer or constructor, with no listeners. Unity's Instantiate copies
                    // the persistent listeners along with the other serialized data.
                    if (typeof(Events.UnityEventBase).IsAssignableFrom(f.FieldType)) continue;
                    f.SetValue(to, Remap(f.GetValue(from), map));
                }
            }
        }

        static object Remap(object v, Dictionary<Object, Object> map)
        {
            if (v is Object o) return map.TryGetValue(o, out Object m) ? m : o;
            if (v is Array a && typeof(Object).IsAssignableFrom(a.GetType().GetElementType()))
            {
                Array copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(Remap(a.GetValue(i), map), i);
                return copy;
            }
            // This is a shallow copy, so for an array of a serializable class, original and clone
            // hold the same element objects, where Unity copies each element.
            if (v is Array arr) return arr.Clone();
            if (v is IList list && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(v.GetType());
                foreach (object item in list) copy.Add(Remap(item, map));
                return copy;
            }
            // Any other reference, such as an instance of a serializable class or a dictionary, is
            // shared between original and clone here. Unity deep-copies serializable class fields
            // and leaves fields it does not serialize, such as dictionaries, at their initial
            // values.
            return v;
        }
    }
}
