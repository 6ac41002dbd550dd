/*
 * Stand-in for Unity's player: it keeps the objects, sends the messages (Awake, OnEnable, Start,
 * Update, LateUpdate, OnDisable, OnDestroy) by reflection, runs coroutines and invokes, loads the
 * scenes that a start registers by name, and plays the game from typed lines: each line is the
 * input of one frame, then one second of game time runs and the changed texts are printed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Engine
    {
        private const float FrameTime = 0.05f;

        public static TextWriter Out = Console.Out;

        /// <summary>The destination image of the last render step.</summary>
        public static RenderTexture LastImage { get; private set; }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<(MonoBehaviour owner, string method, float time)> invokes =
            new List<(MonoBehaviour, string, float)>();
        internal static string pendingScene;
        internal static bool quit;

        private static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();
        private static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        private static readonly List<Object> PendingDestroy = new List<Object>();
        private static readonly Dictionary<TextMeshProUGUI, string> Shown = new Dictionary<TextMeshProUGUI, string>();
        private static readonly Dictionary<(Type, string), MethodInfo> Methods = new Dictionary<(Type, string), MethodInfo>();
        private static List<MonoBehaviour> _building;
        private static GameObject _hovered;
        private static string _view;
        private static string _shownView;

        public static void AddScene(string name, Action build)
        {
            Scenes[name] = build;
        }

        /// <summary>Drops every object, the kept ones too, and loads the scene.</summary>
        public static void Start(string scene)
        {
            foreach (var go in objects.Where(o => o.transform.parent == null).ToList())
                DestroyNow(go);
            Coroutines.Clear();
            invokes.Clear();
            PendingDestroy.Clear();
            Shown.Clear();
            pendingScene = null;
            quit = false;
            _hovered = null;
            _view = _shownView = null;
            Build(scene);
        }

        /// <summary>Plays lines from input until it ends or the game quits.</summary>
        public static void Run(TextReader input)
        {
            string line;
            while (!quit && (line = input.ReadLine()) != null)
                Line(line);
        }

        /// <summary>One typed line: its input in one frame, one second of game time, then the screen.</summary>
        public static void Line(string line)
        {
            line = line.Trim();
            string word = line.Split(' ')[0];
            string rest = line.Length > word.Length ? line.Substring(word.Length + 1).Trim() : "";
            Action ui = null;
            if (word == "click")
            {
                Input.mouse = true;
                if (rest != "")
                    ui = () => Click(rest);
            }
            else if (word == "hover")
                ui = () => Hover(rest);
            else if (word == "menu")
                ui = () => Menu(rest);
            else if (line != "" && char.IsLetter(line[0]) && Enum.TryParse(line, true, out KeyCode key))
                Input.key = key;
            else if (line != "")
                Out.WriteLine($"(unknown input: {line})");

            // Frames here always last exactly 0.05 s, unlike Unity's measured frame time.
            // RoundToInt(1 / 0.05) gives 20 frames, one second per line, and a key or click counts
            // only in the first frame because both are cleared after it.
            for (int i = 0; i < Mathf.RoundToInt(1 / FrameTime) && !quit; i++)
            {
                Frame(ui);
                ui = null;
                Input.key = null;
                Input.mouse = false;
            }

            PrintScreen();
        }

        private static void Frame(Action ui)
        {
            Time.frameCount++;
            Time.time = Time.frameCount * FrameTime;
            Time.deltaTime = FrameTime;
            try
            {
                ui?.Invoke();
            }
            catch (Exception e)
            {
                LogException(e);
            }

            var active = Behaviours().Where(b => b.enabledNow).ToList();
            foreach (var b in active.Where(b => b.enabledNow && !b.started))
            {
                b.started = true;
                Send(b, "Start");
            }

            foreach (var b in active.Where(b => b.enabledNow))
                Send(b, "Update");

            foreach (var c in Coroutines.ToList())
            {
                if (!c.done && Time.frameCount >= c.resumeFrame && Time.time + 1e-4f >= c.resumeTime &&
                    (c.waitFor == null || c.waitFor.done))
                {
                    Step(c);
                }
            }

            Coroutines.RemoveAll(c => c.done);
            foreach (var call in invokes.Where(i => Time.time + 1e-4f >= i.time).ToList())
            {
                invokes.Remove(call);
                if (!call.owner.destroyed)
                    Send(call.owner, call.method);
            }

            foreach (var b in active.Where(b => b.enabledNow))
                Send(b, "LateUpdate");

            Render();
            // Deferred destruction happens after Render here, so a destroyed object still takes
            // part in that frame's render. Unity removes such objects after the update loop,
            // before rendering.
            foreach (var o in PendingDestroy.ToList())
                DestroyNow(o);
            PendingDestroy.Clear();
            if (pendingScene != null)
            {
                string scene = pendingScene;
                pendingScene = null;
                foreach (var go in objects.Where(o => o.transform.parent == null && !o.dontDestroy).ToList())
                    DestroyNow(go);
                Build(scene);
            }
        }

        private static void Build(string scene)
        {
            _building = new List<MonoBehaviour>();
            Scenes[scene]();
            var built = _building;
            _building = null;
            foreach (var b in built.Where(b => b.gameObject.activeInHierarchy))
                Enable(b);
        }

        private static void Render()
        {
            foreach (var camera in Find<Camera>())
            {
                var source = new RenderTexture(Screen.width, Screen.height);
                var destination = new RenderTexture(Screen.width, Screen.height);
                foreach (var b in camera.gameObject.components.OfType<MonoBehaviour>().Where(b => b.enabledNow))
                {
                    var method = b.GetType().GetMethod("OnRenderImage",
                        BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    // Every enabled behaviour on the camera receives the same fresh source and
                    // destination. Unity instead chains image effects, feeding each one's output
                    // into the next.
                    Call(b, method, new object[] { source, destination });
                }

                LastImage = destination;
                var p = camera.transform.position;
                _view = $"(camera at ({p.x:0.#}, {p.y:0.#}, {p.z:0.#}) facing {Mathf.RoundToInt(camera.transform.eulerAngles.y) % 360}, " +
                        $"image {destination.imageWidth} pixels wide)";
            }
        }

        private static void PrintScreen()
        {
            if (_view != _shownView)
                Out.WriteLine(_view);
            _shownView = _view;
            foreach (var text in Behaviours<TextMeshProUGUI>())
            {
                bool shows = text.gameObject.activeInHierarchy;
                Shown.TryGetValue(text, out string last);
                if (shows && last != (text.text ?? ""))
                {
                    string lines = (text.text ?? "").TrimEnd().Replace("\n", "\n    ");
                    Out.WriteLine($"[{text.name}] {lines}".TrimEnd());
                }

                if (shows)
                    Shown[text] = text.text ?? "";
                else
                    Shown.Remove(text);
            }
        }

        private static GameObject Named(string name)
        {
            var go = objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy);
            if (go == null)
                Out.WriteLine($"(nothing named {name} shows)");
            return go;
        }

        private static void Click(string name)
        {
            Named(name)?.GetComponent<Button>()?.onClick.Invoke();
        }

        private static void Hover(string name)
        {
            var data = new PointerEventData();
            if (_hovered != null)
            {
                foreach (var h in _hovered.components.OfType<IPointerExitHandler>().ToList())
                    h.OnPointerExit(data);
            }

            _hovered = Named(name);
            if (_hovered != null)
            {
                foreach (var h in _hovered.components.OfType<IPointerEnterHandler>().ToList())
                    h.OnPointerEnter(data);
            }
        }

        private static void Menu(string item)
        {
            foreach (var b in Behaviours().Where(b => b.gameObject.activeInHierarchy).ToList())
            {
                foreach (var m in b.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (m.GetCustomAttributes<ContextMenuAttribute>().Any(a => a.menuItem == item))
                        Call(b, m, null);
                }
            }
        }

        private static IEnumerable<MonoBehaviour> Behaviours()
        {
            return Behaviours<MonoBehaviour>();
        }

        private static IEnumerable<T> Behaviours<T>()
        {
            return objects.ToList().SelectMany(o => o.components.OfType<T>().ToList());
        }

        internal static IEnumerable<T> Find<T>()
        {
            return objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<T>()).ToList();
        }

        private static void Send(MonoBehaviour b, string message)
        {
            var type = b.GetType();
            if (!Methods.TryGetValue((type, message), out var method))
            {
                for (var t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public |
                                                  BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                }

                Methods[(type, message)] = method;
            }

            if (method != null && !b.destroyed)
            {
                if (Call(b, method, null) is IEnumerator routine)
                    StartCoroutine(b, routine);
            }
        }

        private static object Call(MonoBehaviour b, MethodInfo method, object[] args)
        {
            try
            {
                return method?.Invoke(b, args);
            }
            catch (TargetInvocationException e)
            {
                LogException(e.InnerException);
                return null;
            }
        }

        private static void LogException(Exception e)
        {
            Debug.LogError($"{e.GetType().Name}: {e.Message} (in {e.TargetSite?.DeclaringType?.Name}.{e.TargetSite?.Name})");
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner };
            c.stack.Push(routine);
            Step(c);
            if (!c.done)
                Coroutines.Add(c);
            return c;
        }

        private static void Step(Coroutine c)
        {
            c.waitFor = null;
            c.resumeTime = 0;
            while (!c.done)
            {
                var top = c.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    LogException(e);
                    c.done = true;
                    return;
                }

                if (!moved)
                {
                    c.stack.Pop();
                    c.done = c.stack.Count == 0;
                    continue;
                }

                c.resumeFrame = Time.frameCount + 1;
                switch (top.Current)
                {
                    case IEnumerator nested:
                        c.stack.Push(nested);
                        continue;
                    case Coroutine other:
                        if (other.done)
                            continue;
                        c.waitFor = other;
                        return;
                    case WaitForSeconds wait:
                        c.resumeTime = Time.time + wait.seconds;
                        return;
                    default:
                        return;
                }
            }
        }

        internal static void Added(Component component)
        {
            if (!(component is MonoBehaviour b))
                return;
            FillLists(b);
            if (_building != null)
                _building.Add(b);
            else if (b.gameObject.activeInHierarchy)
                Enable(b);
        }

        /// <summary>Gives null public lists and events an empty value, as Unity's serializer does.</summary>
        private static void FillLists(MonoBehaviour b)
        {
            foreach (var f in b.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                bool list = f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>);
                if ((list || typeof(Events.UnityEvent).IsAssignableFrom(f.FieldType)) && f.GetValue(b) == null)
                    f.SetValue(b, Activator.CreateInstance(f.FieldType));
            }
        }

        internal static void ActiveChanged(GameObject go, bool was)
        {
            bool now = go.activeInHierarchy;
            if (was == now || _building != null)
                return;
            if (now)
                Activate(go);
            else
                Deactivate(go);
        }

        private static void Activate(GameObject go)
        {
            foreach (var b in go.components.OfType<MonoBehaviour>().ToList())
                Enable(b);
            foreach (var child in go.transform.children.ToList())
            {
                if (child.gameObject.activeSelf)
                    Activate(child.gameObject);
            }
        }

        private static void Enable(MonoBehaviour b)
        {
            if (!b.awoken)
            {
                b.awoken = true;
                Send(b, "Awake");
            }

            if (!b.enabledNow && b.gameObject.activeInHierarchy && !b.destroyed)
            {
                b.enabledNow = true;
                Send(b, "OnEnable");
            }
        }

        private static void Deactivate(GameObject go)
        {
            foreach (var b in go.components.OfType<MonoBehaviour>().Where(b => b.enabledNow).ToList())
                Disable(b);

            foreach (var child in go.transform.children.ToList())
            {
                if (child.gameObject.activeSelf)
                    Deactivate(child.gameObject);
            }
        }

        private static void Disable(MonoBehaviour b)
        {
            b.enabledNow = false;
            foreach (var c in Coroutines.Where(c => ReferenceEquals(c.owner, b)))
                c.done = true;
            Send(b, "OnDisable");
        }

        internal static void Destroy(Object obj, bool now)
        {
            if (obj == null)
                return;
            if (now)
                DestroyNow(obj);
            else
                PendingDestroy.Add(obj);
        }

        private static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
                return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy)
                    Deactivate(go);
                MarkDestroyed(go);
                go.transform.parentField?.children.Remove(go.transform);
                go.transform.parentField = null;
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour b && b.enabledNow)
                    Disable(b);
                if (c is MonoBehaviour d && d.awoken)
                    Send(d, "OnDestroy");
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        private static void MarkDestroyed(GameObject go)
        {
            foreach (var child in go.transform.children.ToList())
                MarkDestroyed(child.gameObject);
            foreach (var b in go.components.OfType<MonoBehaviour>().Where(b => b.awoken))
                Send(b, "OnDestroy");
            foreach (var c in go.components)
                c.destroyed = true;
            go.destroyed = true;
            objects.Remove(go);
        }

        /// <summary>Copies the original's hierarchy, pointing references inside it at the copies.</summary>
        internal static T Instantiate<T>(T original, Transform parent, (Vector3, Quaternion)? place) where T : Object
        {
            var source = original is Component oc ? oc.gameObject : (GameObject)(Object)original;
            var map = new Dictionary<Object, Object>();
            var copy = CopyTree(source, map);
            foreach (var pair in map.Where(p => p.Key is Component && !(p.Key is Transform)))
                CopyFields(pair.Key, pair.Value, map);
            copy.name = source.name + "(Clone)";
            copy.transform.SetParent(parent, false);
            if (place.HasValue)
            {
                copy.transform.position = place.Value.Item1;
                copy.transform.rotation = place.Value.Item2;
            }

            // The copy is always made active, unlike Unity, where a clone keeps the original's
            // active state. Copies of the scenes' inactive templates therefore come out active.
            copy.SetActive(true);
            return (T)map[original];
        }

        private static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name) { activeField = false };
            if (source.transform is RectTransform)
                copy.transform.MoveTo(new RectTransform());
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (var c in source.components.Where(c => !(c is Transform)))
            {
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.gameObject = copy;
                copy.components.Add(cc);
                map[c] = cc;
                if (_building != null && cc is MonoBehaviour b)
                    _building.Add(b);
            }

            foreach (var child in source.transform.children)
            {
                var cc = CopyTree(child.gameObject, map);
                cc.activeField = child.gameObject.activeSelf;
                cc.transform.parentField = copy.transform;
                copy.transform.children.Add(cc.transform);
            }

            return copy;
        }

        private static void CopyFields(Object source, Object copy, Dictionary<Object, Object> map)
        {
            for (var t = source.GetType(); t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
            {
                bool engineType = t.Assembly == typeof(Engine).Assembly;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic |
                                              BindingFlags.DeclaredOnly))
                {
                    // Private fields of game types are skipped even when marked SerializeField, so
                    // copies hold their defaults there. Unity copies serialized private fields.
                    if ((f.IsPublic || engineType) && !typeof(Delegate).IsAssignableFrom(f.FieldType))
                        f.SetValue(copy, Remap(f.GetValue(source), map));
                }
            }
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object o:
                    return map.TryGetValue(o, out var mapped) ? mapped : o;
                // Only generic lists are rebuilt with remapped items. An array falls to the
                // default case, and the copy shares it, whereas Unity gives a clone its own
                // serialized arrays.
                case IList list when value.GetType().IsGenericType:
                    var copy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list)
                        copy.Add(Remap(item, map));
                    return copy;
                default:
                    return value;
            }
        }
    }
}
