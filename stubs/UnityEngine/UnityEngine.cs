// Stand-in for the Unity engine, which no registry serves: only the members this project calls.
// There is no frame loop and no sound device; what the engine would do over frames happens at once.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// As in Unity, a destroyed object compares equal to null.
    /// </summary>
    public class Object
    {
        private bool destroyed;

        public string name { get; set; }

        public static void Destroy(Object obj)
        {
            obj.destroyed = true;
            if (obj is Component component)
            {
                component.gameObject.components.Remove(component);
            }
            else if (obj is GameObject gameObject)
            {
                foreach (Component each in gameObject.components.ToArray())
                {
                    Destroy(each);
                }
            }
        }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = ReferenceEquals(x, null) || x.destroyed;
            bool yNull = ReferenceEquals(y, null) || y.destroyed;
            return xNull || yNull ? xNull && yNull : ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool active = true;

        public GameObject(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Adds the components that [RequireComponent] on T names and this lacks first, then T,
        /// and calls Awake on each while this is active.
        /// </summary>
        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public T GetComponent<T>() where T : Component
        {
            return components.Find(component => component is T) as T;
        }

        /// <summary>
        /// Components added while inactive get their Awake when this is set active.
        /// </summary>
        public void SetActive(bool value)
        {
            active = value;
            foreach (Component component in components.ToArray())
            {
                awake(component);
            }
        }

        private Component AddComponent(Type type)
        {
            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (!components.Exists(component => require.type.IsInstanceOfType(component)))
                {
                    AddComponent(require.type);
                }
            }
            Component added = (Component)Activator.CreateInstance(type);
            added.gameObject = this;
            components.Add(added);
            awake(added);
            return added;
        }

        private void awake(Component component)
        {
            if (!active || component.awoken)
            {
                return;
            }
            component.awoken = true;
            for (Type type = component.GetType(); type != null; type = type.BaseType)
            {
                MethodInfo method = type.GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public
                    | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (method != null)
                {
                    method.Invoke(component, BindingFlags.DoNotWrapExceptions, null, null, null);
                    return;
                }
            }
        }
    }

    public class Component : Object
    {
        internal bool awoken;

        public GameObject gameObject { get; internal set; }

        public T GetComponent<T>() where T : Component
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>
        /// Runs the coroutine through at once, running each yielded IEnumerator in place.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            while (routine.MoveNext())
            {
                if (routine.Current is IEnumerator nested)
                {
                    StartCoroutine(nested);
                }
            }
        }
    }

    public class ScriptableObject : Object
    {
    }

    public class AudioClip : Object
    {
    }

    /// <summary>
    /// Keeps state only: it plays when it has a clip, and Pause and Stop end that.
    /// </summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }

        public float volume { get; set; } = 1f;

        public bool loop { get; set; }

        public bool playOnAwake { get; set; } = true;

        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = clip != null;
        }

        public void PlayDelayed(float delay)
        {
            Play();
        }

        public void Pause()
        {
            isPlaying = false;
        }

        public void Stop()
        {
            isPlaying = false;
        }
    }

    public class ResourceRequest
    {
        public bool isDone { get; internal set; }

        public Object asset { get; internal set; }
    }

    /// <summary>
    /// Loads from the Resources folder beside the running program, done at once.
    /// </summary>
    public static class Resources
    {
        public static ResourceRequest LoadAsync<T>(string path) where T : Object
        {
            return new ResourceRequest { isDone = true, asset = load(typeof(T), path) };
        }

        /// <summary>
        /// A clip is any file at the path with an extension, named after the file; another asset is
        /// the YAML file path.asset, whose "- path" lines under a "Field:" line fill that clip array.
        /// Nothing at the path gives null.
        /// </summary>
        private static Object load(Type type, string path)
        {
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            if (type == typeof(AudioClip))
            {
                string folder = Path.GetDirectoryName(file);
                bool found = Directory.Exists(folder)
                    && Directory.GetFiles(folder, Path.GetFileName(file) + ".*").Length > 0;
                return found ? new AudioClip { name = Path.GetFileName(file) } : null;
            }
            if (!File.Exists(file + ".asset"))
            {
                return null;
            }
            Object asset = (Object)Activator.CreateInstance(type);
            asset.name = Path.GetFileName(file);
            FieldInfo field = null;
            List<AudioClip> clips = new List<AudioClip>();
            foreach (string line in File.ReadAllLines(file + ".asset"))
            {
                string text = line.Trim();
                if (text.EndsWith(":"))
                {
                    field = type.GetField(text.TrimEnd(':'));
                    clips = new List<AudioClip>();
                }
                else if (text.StartsWith("- "))
                {
                    clips.Add((AudioClip)load(typeof(AudioClip), text.Substring(2).Trim()));
                }
                field?.SetValue(asset, clips.ToArray());
            }
            return asset;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public readonly Type type;

        public RequireComponent(Type type)
        {
            this.type = type;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class Tooltip : Attribute
    {
        public Tooltip(string tooltip)
        {
        }
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class FormerlySerializedAs : Attribute
    {
        public FormerlySerializedAs(string oldName)
        {
        }
    }
}
