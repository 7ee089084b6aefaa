// Stand-in for Unity's UnityEngine.Object, GameObject and the component classes the scripts use.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        string m_name = string.Empty;

        public virtual string name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Host.Clone(original);
        }

        /// <summary>The first component of that type on an active object of the scene.</summary>
        public static Object FindObjectOfType(Type type)
        {
            return Host.LiveObjects().SelectMany(go => go.m_components).FirstOrDefault(type.IsInstanceOfType);
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        /// <summary>
        /// The body is empty, so nothing is kept across scene loads, unlike Unity, which keeps the
        /// target alive when a new scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;
        internal bool m_isAsset;
        readonly Transform m_transform;

        public GameObject(string name)
        {
            this.name = name;
            m_transform = new Transform();
            m_transform.m_gameObject = this;
            m_components.Add(m_transform);
            Host.s_objects.Add(this);
        }

        public Transform transform
        {
            get { return m_transform; }
        }

        public bool activeSelf
        {
            get { return m_activeSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                Transform parent = m_transform.parent;
                return m_activeSelf && (parent == null ? !m_isAsset : parent.gameObject.activeInHierarchy);
            }
        }

        public void SetActive(bool value)
        {
            m_activeSelf = value;
            Host.Refresh(this);
        }

        public T GetComponent<T>()
        {
            return m_components.OfType<T>().FirstOrDefault();
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type);
            component.m_gameObject = this;
            m_components.Add(component);
            Host.Refresh(this);
            return component;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Host.Walk(this, go =>
            {
                if (includeInactive || go.activeInHierarchy)
                {
                    found.AddRange(go.m_components.OfType<T>());
                }
            });
            return found.ToArray();
        }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            Host.Send(new[] { this }, methodName, value, options);
        }

        public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            var targets = new List<GameObject>();
            Host.Walk(this, go => { if (go.activeInHierarchy) targets.Add(go); });
            Host.Send(targets, methodName, value, options);
        }

        public void BroadcastMessage(string methodName, SendMessageOptions options)
        {
            BroadcastMessage(methodName, null, options);
        }
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;
        internal bool m_awoken;
        internal bool m_isOn;
        internal bool m_started;

        public GameObject gameObject
        {
            get { return m_gameObject; }
        }

        public Transform transform
        {
            get { return m_gameObject.transform; }
        }

        public override string name
        {
            get { return m_gameObject.name; }
            set { m_gameObject.name = value; }
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return m_gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            m_gameObject.SendMessage(methodName, value, options);
        }
    }

    public class Behaviour : Component
    {
        bool m_enabled = true;

        /// <summary>Switching it runs OnEnable or OnDisable when the object is active.</summary>
        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                m_enabled = value;
                if (m_gameObject != null)
                {
                    Host.Refresh(m_gameObject);
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Renderer : Component
    {
        public bool enabled = true;
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Animation : Behaviour
    {
        public bool isPlaying { get; private set; }

        public bool Play()
        {
            // isPlaying is set once from enabled and never cleared here, whereas Unity's Animation
            // reports false once its clip has finished playing.
            isPlaying = enabled;
            return isPlaying;
        }
    }

    public class TextAsset : Object
    {
        readonly byte[] m_bytes;

        public TextAsset(string text)
        {
            m_bytes = System.Text.Encoding.UTF8.GetBytes(text);
        }

        public TextAsset(byte[] bytes)
        {
            m_bytes = bytes;
        }

        public string text
        {
            get { return System.Text.Encoding.UTF8.GetString(m_bytes); }
        }

        public byte[] bytes
        {
            get { return m_bytes; }
        }
    }

    public class Texture2D : Object
    {
    }

    public enum SendMessageOptions
    {
        RequireReceiver,
        DontRequireReceiver
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }
}
