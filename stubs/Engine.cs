// Stand-in for the Unity engine's object model (UnityEngine): objects with Unity's null rule,
// game objects, components, transforms, the script lifecycle, coroutines, Instantiate and the
// frame loop that the host drives. Plain: only the behaviour that src/ calls for.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum FindObjectsInactive { Exclude, Include }
    public enum FindObjectsSortMode { None, InstanceID }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }

    /// <summary>Base of every engine object; a destroyed one compares equal to null.</summary>
    public class Object
    {
        private static int nextId = 1;
        internal readonly int instanceId = nextId++;
        internal bool destroyed;
        public string name { get; set; } = "";

        public override string ToString() => name;
        public override int GetHashCode() => instanceId;
        public override bool Equals(object other) => other == null ? !Alive(this) : ReferenceEquals(this, other);

        private static bool Alive(Object o) => o is not null && !o.destroyed;
        public static implicit operator bool(Object o) => Alive(o);
        public static bool operator ==(Object a, Object b) => !Alive(a) && !Alive(b) || ReferenceEquals(a, b) && Alive(a);
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (obj is null) { return; }
            Engine.destroyQueue.Add((obj, Time.time + t));
        }
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go) { go.transform.root.gameObject.keptOnLoad = true; }
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            Copy(original, parent, copy => { if (worldPositionStays) { copy.transform.position = SourceOf(original).transform.position; } });
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            Instantiate(original, position, rotation, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            Copy(original, parent, copy =>
            {
                copy.transform.position = position;
                copy.transform.rotation = rotation;
            });

        private static GameObject SourceOf(Object original) => original as GameObject ?? ((Component)original).gameObject;
        /// <summary>Copies the original's object under the parent, places it, wakes it and answers the copy of the original.</summary>
        private static T Copy<T>(T original, Transform parent, Action<GameObject> place) where T : Object
        {
            GameObject copy = Engine.Clone(SourceOf(original), parent);
            place(copy);
            Engine.WakeUp(copy);
            // The copy is found by type alone, so when the original's object holds several
            // components of that type, this gives the first of them. Unity instead gives the copy
            // of the very component that was passed in.
            return original is GameObject ? (T)(Object)copy : (T)(Object)copy.GetComponent(original.GetType());
        }

        public static T FindAnyObjectByType<T>() where T : Object => FindAnyObjectByType<T>(FindObjectsInactive.Exclude);
        public static T FindAnyObjectByType<T>(FindObjectsInactive inactive) where T : Object =>
            FindObjectsByType<T>(inactive, FindObjectsSortMode.None).FirstOrDefault();
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object =>
            FindObjectsByType<T>(FindObjectsInactive.Exclude, sortMode);
        public static T[] FindObjectsByType<T>(FindObjectsInactive inactive, FindObjectsSortMode sortMode) where T : Object
        {
            IEnumerable<Object> found = Engine.SceneObjects(inactive == FindObjectsInactive.Include)
                .SelectMany(go => go.components.Cast<Object>().Prepend(go)).OfType<T>();
            if (sortMode == FindObjectsSortMode.InstanceID) { found = found.OrderBy(o => o.instanceId); }
            return found.Cast<T>().ToArray();
        }
    }

    /// <summary>An object in a scene: a name, a tag, an active flag, a transform and components.</summary>
    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfFlag = true;
        internal bool keptOnLoad;
        internal bool prefabHolder;
        public string tag { get; set; } = "Untagged";
        public Transform transform { get; private set; }
        public GameObject gameObject => this;

        public GameObject(string name) : this(name, typeof(Transform)) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Type transformType = components.FirstOrDefault(t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform);
            transform = (Transform)AttachComponent(transformType);
            Engine.roots.Add(this);
            foreach (Type type in components.Where(t => !typeof(Transform).IsAssignableFrom(t))) { AddComponent(type); }
        }

        public bool activeSelf => activeSelfFlag;
        public bool activeInHierarchy => !destroyed && activeSelfFlag && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        internal bool UnderPrefabHolder => prefabHolder || transform.parent != null && transform.parent.gameObject.UnderPrefabHolder;

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value) { return; }
            activeSelfFlag = value;
            if (value) { Engine.WakeUp(this); }
            else { foreach (MonoBehaviour mb in GetComponentsInChildren<MonoBehaviour>(true)) { mb.StopAllCoroutines(); } }
        }

        public bool CompareTag(string tag) => this.tag == tag;

        internal Component AttachComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            component.name = name;
            components.Add(component);
            return component;
        }
        public Component AddComponent(Type type)
        {
            Component component = AttachComponent(type);
            if (!Engine.building && activeInHierarchy) { Engine.Awaken(component); }
            return component;
        }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component GetComponent(Type type) => components.FirstOrDefault(c => c && type.IsInstanceOfType(c));
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public T[] GetComponents<T>() => components.Where(c => c).OfType<T>().ToArray();
        public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            if (!includeInactive && !activeInHierarchy) { return found.ToArray(); }
            found.AddRange(GetComponents<T>());
            foreach (Transform child in transform.children.ToArray()) { found.AddRange(child.gameObject.GetComponentsInChildren<T>(includeInactive)); }
            return found.ToArray();
        }

        /// <summary>
        /// A tag with no matching active object gives null here, and so does a tag that was never
        /// defined. Unity throws for a tag that is not defined.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) =>
            Engine.SceneObjects(false).FirstOrDefault(go => go.tag == tag);
        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
    }

    /// <summary>A part of a game object.</summary>
    public class Component : Object
    {
        private GameObject owner;
        public GameObject gameObject { get => owner; internal set => owner = value; }
        public Transform transform => owner.transform;
        public string tag { get => owner.tag; set => owner.tag = value; }
        public bool CompareTag(string tag) => owner.CompareTag(tag);
        public Component GetComponent(Type type) => owner.GetComponent(type);
        public T GetComponent<T>() => owner.GetComponent<T>();
        public T[] GetComponents<T>() => owner.GetComponents<T>();
        public bool TryGetComponent<T>(out T component) => owner.TryGetComponent(out component);
        public T GetComponentInChildren<T>(bool includeInactive = false) => owner.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => owner.GetComponentsInChildren<T>(includeInactive);
    }

    /// <summary>A component that can be enabled.</summary>
    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    /// <summary>A handle to a running coroutine.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingOn;
        internal int yieldFrame;
        internal bool done;
        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }
    }
    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public class CustomYieldInstruction : IEnumerator
    {
        public virtual bool keepWaiting => false;
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }
    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly float until;
        public WaitForSecondsRealtime(float time) { until = Time.unscaledTime + time; }
        public override bool keepWaiting => Time.unscaledTime < until;
    }

    /// <summary>A script: the engine calls its lifecycle methods by name.</summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(this, routine);
            Engine.coroutines.Add(coroutine);
            // If the owner's object is inactive, Step marks the coroutine done at once and nothing
            // is reported. Unity logs an error that the coroutine couldn't be started because the
            // object is inactive.
            Engine.Step(coroutine, null);
            return coroutine;
        }
        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) { routine.done = true; }
        }
        public void StopAllCoroutines()
        {
            foreach (Coroutine c in Engine.coroutines.Where(c => ReferenceEquals(c.owner, this))) { c.done = true; }
        }
    }

    /// <summary>
    /// The engine's side that the host (the example) drives: scene builders, the frame loop and the
    /// quit request.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<(Object obj, float when)> destroyQueue = new List<(Object, float)>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
        internal static bool building;
        internal static event Action PhysicsStep;

        /// <summary>Seconds that each frame lasts, unscaled.</summary>
        public const float FrameTime = 1f / 60f;
        /// <summary>True once Application.Quit was called.</summary>
        public static bool QuitRequested { get; set; }
        /// <summary>The frames run so far.</summary>
        public static int FrameCount { get; private set; }

        /// <summary>Registers the builder that makes a scene's objects when the scene loads.</summary>
        public static void RegisterScene(string name, Action builder) => sceneBuilders[name] = builder;

        /// <summary>Marks an inactive object as the holder of a scene's prefabs, which no search finds.</summary>
        public static void MarkPrefabHolder(GameObject holder)
        {
            holder.prefabHolder = true;
            holder.SetActive(false);
        }

        /// <summary>Every live object, roots first then their children, in build order.</summary>
        public static IEnumerable<GameObject> AllObjects() => roots.ToArray().SelectMany(r => Subtree(r));
        private static IEnumerable<GameObject> Subtree(GameObject go) =>
            go.transform.children.ToArray().SelectMany(c => Subtree(c.gameObject)).Prepend(go);

        internal static IEnumerable<GameObject> SceneObjects(bool includeInactive) =>
            AllObjects().Where(go => go && !go.UnderPrefabHolder && (includeInactive || go.activeInHierarchy));

        /// <summary>Builds a scene's objects with its builder; they wake when it returns.</summary>
        internal static void Build(string scene)
        {
            var before = new HashSet<GameObject>(AllObjects());
            building = true;
            try { sceneBuilders[scene](); }
            finally { building = false; }
            foreach (GameObject go in AllObjects().Where(g => !before.Contains(g)).ToList()) { WakeUp(go); }
        }

        /// <summary>Wakes every never-woken script of an object and its children that is now active.</summary>
        internal static void WakeUp(GameObject go)
        {
            if (building || !go.activeInHierarchy) { return; }
            foreach (MonoBehaviour mb in go.GetComponentsInChildren<MonoBehaviour>().ToList()) { Awaken(mb); }
        }
        /// <summary>
        /// Only Awake is called here. The stub never calls OnEnable or OnDisable, neither on
        /// waking, nor in SetActive, nor when Behaviour.enabled changes. Unity calls OnEnable right
        /// after Awake and again on each enable, and calls OnDisable on each disable.
        /// </summary>
        internal static void Awaken(Component component)
        {
            if (component is MonoBehaviour mb && !mb.awoken && mb && mb.gameObject.activeInHierarchy)
            {
                mb.awoken = true;
                Call(mb, "Awake");
            }
        }

        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal static MethodInfo Method(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out MethodInfo found)) { return found; }
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name);
                if (found != null) { break; }
            }
            return methods[(type, name)] = found;
        }
        /// <summary>Calls a lifecycle or message method by name, if the script declares one.</summary>
        internal static void Call(MonoBehaviour mb, string name, params object[] args)
        {
            MethodInfo method = Method(mb.GetType(), name);
            if (method == null) { return; }
            try
            {
                object result = method.Invoke(mb, method.GetParameters().Length == 0 ? null : args);
                if (result is IEnumerator routine) { mb.StartCoroutine(routine); }
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        /// <summary>Runs one frame: physics step, Start, Update, coroutines, LateUpdate, then destruction and scene loads.</summary>
        public static void Frame()
        {
            FrameCount++;
            Time.Advance();
            List<MonoBehaviour> live = LiveScripts();
            // FixedUpdate runs exactly once for each frame here, so it is tied to FrameTime. Unity
            // runs it zero or more times per frame, as many as its fixed timestep calls for.
            foreach (MonoBehaviour mb in live) { if (mb.started && Alive(mb)) { Call(mb, "FixedUpdate"); } }
            PhysicsStep?.Invoke();
            ResumeCoroutines(typeof(WaitForFixedUpdate));
            foreach (MonoBehaviour mb in LiveScripts()) { if (!mb.started && Alive(mb)) { mb.started = true; Call(mb, "Start"); } }
            foreach (MonoBehaviour mb in LiveScripts()) { if (mb.started && Alive(mb)) { Call(mb, "Update"); } }
            ResumeCoroutines(null);
            foreach (MonoBehaviour mb in LiveScripts()) { if (mb.started && Alive(mb)) { Call(mb, "LateUpdate"); } }
            EndOfFrame();
            Input.EndFrame();
        }
        private static bool Alive(MonoBehaviour mb) => mb && mb.enabled && mb.gameObject.activeInHierarchy;
        private static List<MonoBehaviour> LiveScripts() =>
            SceneObjects(false).SelectMany(go => go.components.OfType<MonoBehaviour>()).Where(mb => mb && mb.awoken && mb.enabled).ToList();

        internal static void EndOfFrame()
        {
            var due = destroyQueue.Where(d => d.when <= Time.time).ToList();
            destroyQueue.RemoveAll(d => d.when <= Time.time);
            foreach ((Object obj, float _) in due) { DestroyNow(obj); }
            SceneManagement.SceneManager.ProcessLoads();
        }

        internal static void DestroyNow(Object obj)
        {
            if (!obj) { return; }
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToArray()) { DestroyNow(child.gameObject); }
                foreach (Component c in go.components.ToArray()) { DestroyNow(c); }
                go.destroyed = true;
                go.transform.parent?.children.Remove(go.transform);
                roots.Remove(go);
            }
            else if (obj is Component component)
            {
                if (component is MonoBehaviour mb)
                {
                    mb.StopAllCoroutines();
                    if (mb.awoken) { Call(mb, "OnDestroy"); }
                }
                component.destroyed = true;
                if (!(component is Transform)) { component.gameObject.components.Remove(component); }
            }
            else { obj.destroyed = true; }
        }

        /// <summary>Steps a coroutine until it waits; returns once it waits or ends.</summary>
        internal static void Step(Coroutine c, Type resumedBy)
        {
            while (!c.done)
            {
                if (!c.owner || !c.owner.gameObject.activeInHierarchy) { c.done = true; break; }
                switch (c.waitingOn)
                {
                    case WaitForSeconds w when Time.time < w.seconds: return;
                    case WaitForFixedUpdate _ when resumedBy != typeof(WaitForFixedUpdate): return;
                    case Coroutine other when !other.done: return;
                    case AsyncOperation op when !op.isDone: return;
                    case CustomYieldInstruction custom when custom.keepWaiting: return;
                }
                c.waitingOn = null;
                IEnumerator top = c.stack.Peek();
                if (!top.MoveNext())
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) { c.done = true; }
                    continue;
                }
                object current = top.Current;
                if (current is WaitForSeconds delay) { c.waitingOn = new WaitForSeconds(Time.time + delay.seconds); return; }
                if (current is IEnumerator nested && !(current is CustomYieldInstruction)) { c.stack.Push(nested); continue; }
                c.waitingOn = current ?? new YieldInstruction();
                c.yieldFrame = FrameCount;
                return;
            }
            coroutines.Remove(c);
        }
        private static void ResumeCoroutines(Type resumedBy)
        {
            foreach (Coroutine c in coroutines.ToList())
            {
                if (c.done) { coroutines.Remove(c); continue; }
                if (c.waitingOn is WaitForFixedUpdate != (resumedBy == typeof(WaitForFixedUpdate))) { continue; }
                if (c.waitingOn?.GetType() == typeof(YieldInstruction))
                {
                    if (c.yieldFrame == FrameCount) { continue; }
                    c.waitingOn = null;
                }
                Step(c, resumedBy);
            }
        }

        /// <summary>Copies an object with its children and components, pointing inner references at the copy.</summary>
        internal static GameObject Clone(GameObject source, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(source, map);
            copy.transform.SetParent(parent, false);
            // Only the local position is restored on the copy. CopyFields skips every field
            // declared in Transform, so a clone's transforms start with identity rotation and unit
            // scale. Unity copies rotation and scale along with position.
            copy.transform.localPosition = source.transform.localPosition;
            foreach (KeyValuePair<Object, Object> pair in map.Where(p => p.Key is Component).ToList())
            {
                CopyFields(pair.Key, pair.Value, map);
            }
            return copy;
        }
        private static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            bool wasBuilding = building;
            building = true;
            // Every object in the copied tree gets "(Clone)" added, children included, and a name
            // that already ends in it is left as it is. Unity renames only the root of the copy
            // and adds the suffix again to a name that already has it.
            var copy = new GameObject(source.name.EndsWith("(Clone)") ? source.name : source.name + "(Clone)", source.transform.GetType())
            {
                tag = source.tag,
                activeSelfFlag = source.activeSelfFlag
            };
            building = wasBuilding;
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (Component c in source.components.Where(c => c && !(c is Transform))) { map[c] = copy.AttachComponent(c.GetType()); }
            foreach (Transform child in source.transform.children)
            {
                GameObject childCopy = CopyTree(child.gameObject, map);
                childCopy.transform.SetParent(copy.transform, false);
                childCopy.transform.localPosition = child.localPosition;
            }
            return copy;
        }
        private static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != null && t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.DeclaringType == typeof(Component) || f.DeclaringType == typeof(Object) || f.DeclaringType == typeof(Transform)) { continue; }
                    if (f.DeclaringType == typeof(MonoBehaviour) || f.IsInitOnly) { continue; }
                    bool serialized = f.IsPublic || f.GetCustomAttribute<SerializeField>() != null;
                    bool engineType = f.DeclaringType.Namespace != null && (f.DeclaringType.Namespace.StartsWith("UnityEngine") || f.DeclaringType.Namespace == "TMPro");
                    if (!engineType && (!serialized || f.IsNotSerialized || !Serializable(f.FieldType))) { continue; }
                    f.SetValue(to, Remap(f.GetValue(from), map));
                }
            }
        }
        private static bool Serializable(Type type) =>
            !typeof(Delegate).IsAssignableFrom(type) && !type.IsInterface
            && (!type.IsGenericType || type.GetGenericTypeDefinition() == typeof(List<>));
        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object o: return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case Array array when array.GetType().GetElementType().IsSubclassOf(typeof(Object)) || array.GetType().GetElementType() == typeof(Object):
                    Array copy = (Array)array.Clone();
                    for (int i = 0; i < copy.Length; i++) { copy.SetValue(Remap(copy.GetValue(i), map), i); }
                    return copy;
                case IList list when value.GetType().IsGenericType:
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list) { newList.Add(Remap(item, map)); }
                    return newList;
                case Events.UnityEventBase unityEvent: return unityEvent.Copy();
                default: return value;
            }
        }
    }

    /// <summary>Position, rotation, scale and the parent-child tree of an object.</summary>
    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;
        public Vector3 localPosition { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent { get => parentTransform; set => SetParent(value); }
        public Transform root => parentTransform == null ? this : parentTransform.root;
        public int childCount => children.Count;
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        public Vector3 position
        {
            // World position here is the parent's position plus the local one, so the parent's
            // rotation and scale are ignored. The rotation property is also not combined with the
            // parent's rotation. In Unity both are transformed through the whole parent chain.
            get => parentTransform == null ? localPosition : parentTransform.position + localPosition;
            set => localPosition = parentTransform == null ? value : value - parentTransform.position;
        }

        public void SetParent(Transform newParent) => SetParent(newParent, true);
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 world = position;
            parentTransform?.children.Remove(this);
            if (parentTransform == null) { Engine.roots.Remove(gameObject); }
            parentTransform = newParent;
            if (newParent == null) { Engine.roots.Add(gameObject); }
            else { newParent.children.Add(this); }
            if (worldPositionStays) { position = world; }
        }
        public void Translate(Vector3 translation) => position += translation;
    }

    /// <summary>A transform with a size, centred on its position, for UI layout and hit tests.</summary>
    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        public Rect rect => new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);
        internal bool Contains(Vector2 point) =>
            Mathf.Abs(point.x - position.x) <= sizeDelta.x * localScale.x / 2 && Mathf.Abs(point.y - position.y) <= sizeDelta.y * localScale.y / 2;
    }
}
