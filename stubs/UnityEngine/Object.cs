// Stand-in for the Unity engine's object model: objects, the scene, components and their messages.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Keeps the scene as a list of root objects, each a tree of transforms whose objects carry
    /// their components. Awake is sent when a component joins an object in the scene or comes with
    /// an instantiated copy; PlayerLoop.RunFrame sends Start and Update, then steps the coroutines.
    /// </summary>
    public class Object
    {
        internal bool destroyed;

        public string name { get; set; }

        /// <summary>
        /// Destruction takes effect at once and sends no OnDestroy, whereas Unity delays it until
        /// after the current Update loop and then calls OnDestroy.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject gameObject)
            {
                gameObject.transform.SetParent(null, false);
                foreach (Component component in gameObject.GetComponentsInChildren<Component>(true))
                {
                    component.destroyed = component.gameObject.destroyed = true;
                }
            }
            else if (obj is Component component)
            {
                component.gameObject.components.Remove(component);
                component.destroyed = true;
            }
        }

        /// <summary>A copy of the object and its children joins the scene and wakes; its components keep the
        /// original's field values, references shallow-copied (not re-pointed into the copy as Unity does).</summary>
        public static Object Instantiate(Object original)
        {
            GameObject copy = Copy((GameObject)original);
            copy.name = original.name + "(Clone)";
            GameObject.roots.Add(copy);
            foreach (Component component in copy.GetComponentsInChildren<Component>(true))
            {
                component.SendMessage("Awake");
            }
            return copy;
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Instantiate((Object)original);
        }

        static GameObject Copy(GameObject original)
        {
            GameObject copy = new GameObject(original.name, false) { layer = original.layer };
            foreach (Component component in original.components.Where(c => !(c is Transform)))
            {
                Component clone = (Component)component.MemberwiseClone();
                clone.gameObject = copy;
                if (clone is MonoBehaviour behaviour)
                {
                    behaviour.started = false;
                }
                copy.components.Add(clone);
            }
            foreach (Transform child in original.transform.children)
            {
                Copy(child.gameObject).transform.SetParent(copy.transform, false);
            }
            return copy;
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();

        public int layer { get; set; }

        public Transform transform { get; private set; }

        public GameObject(string name) : this(name, true)
        {
        }

        /// <summary>An object outside the scene, as a loaded asset is, when inScene is false.</summary>
        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            transform = (Transform)AddComponent(typeof(Transform));
            if (inScene)
            {
                roots.Add(this);
            }
        }

        internal bool inScene
        {
            get
            {
                Transform root = transform;
                while (root.parent != null)
                {
                    root = root.parent;
                }
                return roots.Contains(root.gameObject);
            }
        }

        /// <summary>Finds an object of the scene by its name, or by a path from a root object such as "Driver/LoadingCanvas".</summary>
        public static GameObject Find(string name)
        {
            int slash = name.IndexOf('/');
            if (slash >= 0)
            {
                GameObject root = roots.FirstOrDefault(r => r.name == name.Substring(0, slash));
                Transform found = root == null ? null : root.transform.Find(name.Substring(slash + 1));
                return found == null ? null : found.gameObject;
            }
            return roots.SelectMany(r => r.GetComponentsInChildren<Transform>(true))
                .Select(t => t.gameObject).FirstOrDefault(g => g.name == name);
        }

        public Component AddComponent(Type componentType)
        {
            Component component = (Component)Activator.CreateInstance(componentType, true);
            component.gameObject = this;
            components.Add(component);
            if (transform != null && inScene)
            {
                component.SendMessage("Awake");
            }
            return component;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentsInChildren<T>(false).FirstOrDefault();
        }

        /// <summary>
        /// includeInactive is ignored, since objects have no active state here; Unity leaves out
        /// inactive children when it is false.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return components.OfType<T>()
                .Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>(includeInactive)))
                .ToArray();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        /// <summary>Calls the method of that name, as Unity calls its messages; what it throws is logged.</summary>
        internal void SendMessage(string methodName)
        {
            MethodInfo method = GetType().GetMethod(methodName,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            try
            {
                if (method != null)
                {
                    method.Invoke(this, null);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }

        /// <summary>Finds a child by its name, or a descendant by a path such as "a/b".</summary>
        public Transform Find(string n)
        {
            Transform found = this;
            foreach (string part in n.Split('/'))
            {
                found = found.children.FirstOrDefault(c => c.gameObject.name == part);
                if (found == null)
                {
                    return null;
                }
            }
            return found;
        }

        public void SetParent(Transform p)
        {
            SetParent(p, true);
        }

        /// <summary>
        /// worldPositionStays is ignored, and a null parent takes the object out of the scene,
        /// whereas in Unity it makes the object a root.
        /// </summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (parent != null)
            {
                parent.children.Remove(this);
            }
            GameObject.roots.Remove(gameObject);
            parent = p;
            if (p != null)
            {
                p.children.Add(this);
            }
        }
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        /// <summary>Runs the routine to its first yield now, then one step a frame.</summary>
        public Coroutine StartCoroutine(System.Collections.IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(this, routine);
            if (coroutine.Step())
            {
                PlayerLoop.coroutines.Add(coroutine);
            }
            return coroutine;
        }
    }

    public sealed class Coroutine
    {
        readonly MonoBehaviour owner;
        readonly System.Collections.IEnumerator routine;

        internal Coroutine(MonoBehaviour owner, System.Collections.IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        /// <summary>Goes on to the next yield; false once the routine has ended, failed or lost its owner.</summary>
        internal bool Step()
        {
            try
            {
                // The yielded value is ignored, so every yield, WaitForSeconds or a WWW included,
                // lasts one frame, while Unity waits for what was yielded.
                return !owner.destroyed && routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                return false;
            }
        }
    }

    /// <summary>The frame loop that the player (or a test) drives.</summary>
    public static class PlayerLoop
    {
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static float lastFrameTime = Time.unscaledTime;

        /// <summary>One frame: Start before a behaviour's first Update, Update, then one step of each coroutine.</summary>
        public static void RunFrame()
        {
            float now = Time.unscaledTime;
            Time.unscaledDeltaTime = now - lastFrameTime;
            lastFrameTime = now;

            MonoBehaviour[] behaviours = GameObject.roots.ToArray()
                .SelectMany(r => r.GetComponentsInChildren<MonoBehaviour>(true)).ToArray();
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (!behaviour.started && !behaviour.destroyed)
                {
                    behaviour.started = true;
                    behaviour.SendMessage("Start");
                }
                if (!behaviour.destroyed)
                {
                    behaviour.SendMessage("Update");
                }
            }
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                if (!coroutine.Step())
                {
                    coroutines.Remove(coroutine);
                }
            }
        }

        /// <summary>Unloads the scene: its objects and coroutines; the next frame's delta counts from now.</summary>
        public static void Clear()
        {
            lastFrameTime = Time.unscaledTime;
            GameObject.roots.Clear();
            coroutines.Clear();
        }
    }
}
