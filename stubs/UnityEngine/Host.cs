// The host side of the Unity stand-in: what the Unity player does for the scripts. It builds
// scenes, runs the frame loop and the messages, clones prefabs, and passes on the player's
// clicks, keys and typing. The example and the tests drive it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Host
    {
        internal static readonly List<GameObject> s_objects = new List<GameObject>();
        static readonly List<Action> s_later = new List<Action>();
        const BindingFlags c_members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>Every Debug.Log, LogWarning, LogError and OpenURL line.</summary>
        public static readonly List<string> Log = new List<string>();

        /// <summary>Every text the last OnGUI pass drew, in order.</summary>
        public static IReadOnlyList<string> Texts { get; private set; } = new List<string>();

        #region Scenes

        /// <summary>Destroys every object and clears queued events, input, GUI state and Time.</summary>
        public static void NewScene()
        {
            // Every object goes, whereas a Unity scene load keeps DontDestroyOnLoad objects.
            foreach (Component component in s_objects.SelectMany(go => go.m_components).ToList())
            {
                if (component.m_isOn)
                {
                    component.m_isOn = false;
                    Call(component, "OnDisable", null);
                }
                if (component.m_awoken)
                {
                    Call(component, "OnDestroy", null);
                }
            }
            s_objects.Clear();
            s_later.Clear();
            Input.s_pressed.Clear();
            Input.s_down.Clear();
            GUILayout.s_clicks.Clear();
            GUILayout.s_typed.Clear();
            GUILayout.s_slides.Clear();
            Texts = new List<string>();
            Time.timeScale = 1f;
            Time.deltaTime = 0f;
            Time.frameCount = 0;
        }

        /// <summary>A new inactive object; under a prefab it is active, as the prefab's parts are.</summary>
        public static GameObject Create(string name, Transform parent = null)
        {
            GameObject go = new GameObject(name);
            // A scene object starts inactive, so Awake waits for Activate; in Unity a new
            // GameObject is active and AddComponent wakes its script at once.
            go.m_activeSelf = parent != null && IsAsset(parent.gameObject);
            if (parent != null)
            {
                go.transform.SetParent(parent, false);
            }
            return go;
        }

        /// <summary>An asset object to hand to Instantiate: active, outside the scene.</summary>
        public static GameObject Prefab(string name)
        {
            GameObject go = new GameObject(name);
            go.m_isAsset = true;
            return go;
        }

        public static T Add<T>(GameObject go) where T : Component
        {
            return go.AddComponent<T>();
        }

        /// <summary>Sets a field by name, whatever its access, as the scene file would.</summary>
        public static void Set(object target, string field, object value)
        {
            for (System.Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo info = type.GetField(field, c_members);
                if (info != null)
                {
                    info.SetValue(target, value);
                    return;
                }
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        public static void Activate(GameObject go)
        {
            go.SetActive(true);
        }

        /// <summary>A text asset read from a file under Application.dataPath.</summary>
        public static TextAsset LoadAsset(string path)
        {
            string full = System.IO.Path.Combine(Application.dataPath, path);
            return new TextAsset(System.IO.File.ReadAllBytes(full)) { name = System.IO.Path.GetFileNameWithoutExtension(full) };
        }

        #endregion

        #region Frames and input

        /// <summary>One frame: queued plugin events, then Start, Update, LateUpdate and OnGUI.</summary>
        public static void Frame(float deltaTime = 1f / 30f)
        {
            // Time moves by the given step, not the clock: realtimeSinceStartup grows by the
            // unscaled step, 1/30 s by default.
            Time.deltaTime = deltaTime * Time.timeScale;
            Time.realtimeSinceStartup += deltaTime;
            Time.frameCount++;
            Input.s_down.UnionWith(Input.s_pressed);
            Input.s_pressed.Clear();

            Action[] later = s_later.ToArray();
            s_later.Clear();
            foreach (Action action in later)
            {
                action();
            }

            foreach (MonoBehaviour behaviour in Running())
            {
                if (!behaviour.m_started)
                {
                    behaviour.m_started = true;
                    Call(behaviour, "Start", null);
                }
            }
            foreach (string message in new[] { "Update", "LateUpdate" })
            {
                foreach (MonoBehaviour behaviour in Running())
                {
                    Call(behaviour, message, null);
                }
            }

            // OnGUI runs once per frame, after LateUpdate; Unity calls it at least twice a frame,
            // for layout and repaint, and again for each input event.
            GUILayout.s_texts.Clear();
            GUILayout.s_sliderIndex = 0;
            foreach (MonoBehaviour behaviour in Running())
            {
                Call(behaviour, "OnGUI", null);
            }
            Texts = GUILayout.s_texts.ToList();
            GUILayout.s_clicks.Clear();
            GUILayout.s_typed.Clear();
            GUILayout.s_slides.Clear();
            Input.s_down.Clear();
        }

        public static void Frames(int count, float deltaTime = 1f / 30f)
        {
            for (int i = 0; i < count; i++)
            {
                Frame(deltaTime);
            }
        }

        /// <summary>Runs the action at the start of the next frame, as plugins answer.</summary>
        public static void Later(Action action)
        {
            s_later.Add(action);
        }

        /// <summary>Sends an application message (OnApplicationPause, OnApplicationQuit) to every live component.</summary>
        public static void SendApplicationMessage(string name, params object[] args)
        {
            foreach (MonoBehaviour behaviour in LiveObjects().SelectMany(go => go.m_components).OfType<MonoBehaviour>().ToList())
            {
                Call(behaviour, name, args);
            }
        }

        public static void PressKey(KeyCode key)
        {
            Input.s_pressed.Add(key);
        }

        public static void Click(string text)
        {
            GUILayout.s_clicks.Add(text);
        }

        public static void Type(string currentText, string newText)
        {
            GUILayout.s_typed[currentText] = newText;
        }

        public static void Slide(int index, float value)
        {
            GUILayout.s_slides[index] = value;
        }

        #endregion

        #region Engine internals

        internal static void Print(object message)
        {
            string line = message == null ? "Null" : message.ToString();
            Log.Add(line);
            Console.WriteLine(line);
        }

        internal static IEnumerable<GameObject> LiveObjects()
        {
            return s_objects.Where(go => go.activeInHierarchy).ToList();
        }

        static List<MonoBehaviour> Running()
        {
            return LiveObjects().SelectMany(go => go.m_components).OfType<MonoBehaviour>().Where(b => b.m_isOn).ToList();
        }

        static bool IsAsset(GameObject go)
        {
            Transform t = go.transform;
            while (t.parent != null)
            {
                t = t.parent;
            }
            return t.gameObject.m_isAsset;
        }

        internal static void Walk(GameObject root, Action<GameObject> visit)
        {
            visit(root);
            for (int i = 0; i < root.transform.childCount; i++)
            {
                Walk(root.transform.GetChild(i).gameObject, visit);
            }
        }

        /// <summary>
        /// Runs Awake for components first live, then OnEnable or OnDisable where a behaviour's
        /// state changed, over the object and its children.
        /// </summary>
        internal static void Refresh(GameObject root)
        {
            Walk(root, go =>
            {
                bool live = go.activeInHierarchy && s_objects.Contains(go);
                foreach (Component component in go.m_components.ToList())
                {
                    if (live && !component.m_awoken)
                    {
                        component.m_awoken = true;
                        FillSerialized(component, 0);
                        Call(component, "Awake", null);
                    }
                    Behaviour behaviour = component as Behaviour;
                    bool on = live && behaviour != null && behaviour.enabled && component.m_awoken;
                    if (behaviour != null && on != component.m_isOn)
                    {
                        component.m_isOn = on;
                        Call(component, on ? "OnEnable" : "OnDisable", null);
                    }
                }
            });
        }

        internal static void Send(IEnumerable<GameObject> targets, string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (MonoBehaviour behaviour in targets.SelectMany(go => go.m_components).OfType<MonoBehaviour>().ToList())
            {
                received |= Call(behaviour, methodName, new[] { value });
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        /// <summary>
        /// Calls the message on a script, whatever its access, with the arguments or none. An
        /// exception is logged and the frame goes on, as in Unity.
        /// </summary>
        static bool Call(Component component, string name, object[] args)
        {
            if (!(component is MonoBehaviour))
            {
                return false;
            }
            for (System.Type type = component.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                foreach (MethodInfo method in type.GetMethods(c_members).Where(m => m.Name == name))
                {
                    int count = method.GetParameters().Length;
                    if (count == 0 || (args != null && count == args.Length))
                    {
                        try
                        {
                            method.Invoke(component, count == 0 ? null : args);
                        }
                        catch (TargetInvocationException e)
                        {
                            Debug.LogError(e.InnerException);
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        #endregion

        #region Serialisation

        static bool IsSerialized(FieldInfo field)
        {
            return !field.IsStatic && !field.IsInitOnly && !field.IsDefined(typeof(NonSerializedAttribute))
                && (field.IsPublic || field.IsDefined(typeof(SerializeField)))
                && !typeof(Delegate).IsAssignableFrom(field.FieldType) && !field.FieldType.IsInterface;
        }

        static IEnumerable<FieldInfo> SerializedFields(System.Type type)
        {
            for (; type != null && type != typeof(MonoBehaviour) && type != typeof(object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(c_members).Where(IsSerialized))
                {
                    yield return field;
                }
            }
        }

        static bool IsSerializableClass(System.Type type)
        {
            return type.IsClass && type != typeof(string) && !typeof(Object).IsAssignableFrom(type)
                && type.IsDefined(typeof(SerializableAttribute), false) && !type.IsArray && !typeof(IEnumerable).IsAssignableFrom(type);
        }

        /// <summary>As Unity's serializer: serialized lists, arrays and [Serializable] classes are never null.</summary>
        static void FillSerialized(object target, int depth)
        {
            // Nesting past depth 7 is left unfilled; Unity's serializer goes to a depth of ten.
            if (depth > 7 || target is Transform)
            {
                return;
            }
            foreach (FieldInfo field in SerializedFields(target.GetType()))
            {
                System.Type type = field.FieldType;
                object value = field.GetValue(target);
                // Null string fields stay null here; Unity's serializer gives them an empty
                // string.
                if (value == null)
                {
                    if (type.IsArray)
                        value = Array.CreateInstance(type.GetElementType(), 0);
                    else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                        value = Activator.CreateInstance(type);
                    else if (IsSerializableClass(type) && type.GetConstructor(System.Type.EmptyTypes) != null)
                        value = Activator.CreateInstance(type);
                    field.SetValue(target, value);
                }
                if (value != null && IsSerializableClass(value.GetType()))
                {
                    FillSerialized(value, depth + 1);
                }
                else if (value is IList list && !(value is Array && type.GetElementType().IsPrimitive))
                {
                    foreach (object item in list)
                    {
                        if (item != null && IsSerializableClass(item.GetType()))
                        {
                            FillSerialized(item, depth + 1);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clones an object with its children and components, copies their serialized fields, and
        /// points references inside the clone at the clone's own objects, as Unity does for a
        /// prefab. The clone is in the scene; a live one runs Awake at once.
        /// </summary>
        internal static Object Clone(Object original)
        {
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject copy = CloneTree(source, map);
            copy.name = source.name + "(Clone)";
            copy.transform.localPosition = source.transform.position;
            copy.transform.localRotation = source.transform.rotation;
            foreach (KeyValuePair<Object, Object> pair in map.Where(p => p.Key is Component && !(p.Key is Transform)).ToList())
            {
                foreach (FieldInfo field in SerializedFields(pair.Key.GetType()))
                {
                    field.SetValue(pair.Value, CopyValue(field.GetValue(pair.Key), map));
                }
            }
            copy.m_activeSelf = source.m_activeSelf;
            Refresh(copy);
            return map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name);
            copy.m_activeSelf = false;
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            foreach (Component component in source.m_components.Where(c => !(c is Transform)))
            {
                map[component] = copy.AddComponent(component.GetType());
            }
            for (int i = 0; i < source.transform.childCount; i++)
            {
                GameObject child = CloneTree(source.transform.GetChild(i).gameObject, map);
                child.transform.SetParent(copy.transform, false);
                child.m_activeSelf = source.transform.GetChild(i).gameObject.m_activeSelf;
            }
            return copy;
        }

        static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            if (value is Object)
            {
                Object mapped;
                return map.TryGetValue((Object)value, out mapped) ? mapped : value;
            }
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CopyValue(array.GetValue(i), map), i);
                }
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                IList copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list)
                {
                    copy.Add(CopyValue(item, map));
                }
                return copy;
            }
            if (value != null && IsSerializableClass(value.GetType()))
            {
                object copy = Activator.CreateInstance(value.GetType());
                foreach (FieldInfo field in SerializedFields(value.GetType()))
                {
                    field.SetValue(copy, CopyValue(field.GetValue(value), map));
                }
                return copy;
            }
            return value;
        }

        #endregion
    }
}
