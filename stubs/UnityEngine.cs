// Stand-in for the Unity engine: objects, components, frames, coroutines, scenes and the few
// engine services that the game's scripts call. Not Unity's code; written from those calls.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        /// <summary>
        /// Copies the component's object, with its children, under parent, and returns the copy's
        /// component.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Component
        {
            var source = original.gameObject;
            return (T)Engine.Copy(source, parent).components[source.components.IndexOf(original)];
        }

        internal Object Clone()
        {
            return (Object)MemberwiseClone();
        }

        public static void Destroy(GameObject obj)
        {
            Engine.doomed.Add(obj);
        }

        /// <summary>
        /// Every T in the open scenes, on inactive objects too.
        /// </summary>
        public static T[] FindObjectsOfType<T>()
        {
            // In this stub, components on inactive objects are returned as well, unlike Unity's
            // FindObjectsOfType, which by default leaves out inactive objects.
            return Engine.objects.SelectMany(o => o.components).OfType<T>().ToArray();
        }

        public static T FindObjectOfType<T>()
        {
            return FindObjectsOfType<T>().FirstOrDefault();
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public readonly Transform transform;
        public bool activeSelf { get; internal set; } = true;

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            Engine.objects.Add(this);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            if (!Engine.loading && activeInHierarchy)
                Engine.Wake(component);
            return component;
        }

        public void SetActive(bool value)
        {
            if (activeSelf == value)
                return;
            activeSelf = value;
            // Deactivating only drops coroutines in this stub; Unity also calls OnDisable on the
            // object's enabled scripts, which never happens here.
            if (value)
                Engine.Wake(this);
            else
                Engine.routines.RemoveAll(r => !r.owner.gameObject.activeInHierarchy);
        }

        /// <summary>
        /// Calls the named method on every component of this object that has one.
        /// </summary>
        public void SendMessage(string methodName, object value = null)
        {
            // A method name that no component has is silently ignored in this stub, while Unity's
            // SendMessage by default logs an error when nothing receives it.
            foreach (var component in components.ToArray())
                Engine.Call(component, methodName, value);
        }

        internal IEnumerable<T> Found<T>()
        {
            return components.OfType<T>().Concat(transform.children.Where(c => c.gameObject.activeSelf).SelectMany(c => c.gameObject.Found<T>()));
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T[] GetComponentsInChildren<T>()
        {
            return gameObject.Found<T>().ToArray();
        }
    }

    public class Behaviour : Component
    {
        bool on = true;

        public bool enabled
        {
            get => on;
            set
            {
                if (on == value)
                    return;
                // Setting false calls nothing in this stub, where Unity would call OnDisable.
                on = value;
                if (value && this is MonoBehaviour behaviour && behaviour.awoken && gameObject.activeInHierarchy)
                    Engine.Call(this, "OnEnable");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public void StartCoroutine(IEnumerator routine)
        {
            var running = new Engine.Routine { owner = this, steps = routine };
            Engine.routines.Add(running);
            Engine.Step(running);
        }

        public void StopAllCoroutines()
        {
            Engine.routines.RemoveAll(r => r.owner == this);
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform up;
        /// <summary>
        /// In this stub, position is a plain field, so moving a parent leaves its children's
        /// positions unchanged; in Unity, children's world positions follow the parent.
        /// </summary>
        public Vector3 position;
        public Quaternion rotation;

        public Transform parent
        {
            get => up;
            set
            {
                up?.children.Remove(this);
                up = value;
                value?.children.Add(this);
            }
        }

        public int childCount => children.Count;

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public IEnumerator GetEnumerator()
        {
            return children.ToList().GetEnumerator();
        }
    }

    /// <summary>
    /// The host's side of the engine: the frame loop, waking, copying and destroying objects.
    /// </summary>
    public static class Engine
    {
        internal class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator steps;
            public float at;
            public bool endOfFrame;
        }

        /// <summary>
        /// Runs awaited continuations on the frame loop, as Unity's SynchronizationContext does.
        /// </summary>
        class Loop : SynchronizationContext
        {
            public readonly ConcurrentQueue<Action> posts = new ConcurrentQueue<Action>();

            public override void Post(SendOrPostCallback callback, object state)
            {
                posts.Enqueue(() => callback(state));
            }
        }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Routine> routines = new List<Routine>();
        internal static readonly List<GameObject> doomed = new List<GameObject>();
        internal static bool loading;
        static readonly Loop loop = new Loop();
        static readonly Stopwatch clock = Stopwatch.StartNew();

        static float Now => (float)clock.Elapsed.TotalSeconds;

        /// <summary>
        /// Runs frames at the real clock's pace for the given seconds, or until the condition holds.
        /// </summary>
        public static void Run(float seconds, Func<bool> until = null)
        {
            Attach();
            var end = Now + seconds;
            while (Now < end && until?.Invoke() != true)
            {
                Frame();
                Thread.Sleep(10);
            }
        }

        internal static void Attach()
        {
            SynchronizationContext.SetSynchronizationContext(loop);
        }

        static void Frame()
        {
            while (loop.posts.TryDequeue(out var post))
                post();
            foreach (var behaviour in Live().Where(b => !b.started))
            {
                behaviour.started = true;
                Call(behaviour, "Start");
            }
            foreach (var behaviour in Live())
                Call(behaviour, "Update");
            Resume(false);
            foreach (var behaviour in Live())
                Call(behaviour, "LateUpdate");
            Resume(true);
            foreach (var gameObject in doomed.ToArray())
                Kill(gameObject);
            doomed.Clear();
            ControlFreak2.CF2Input.clicked = false;
        }

        static MonoBehaviour[] Live()
        {
            return objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components).OfType<MonoBehaviour>().Where(b => b.awoken && b.enabled).ToArray();
        }

        static void Resume(bool endOfFrame)
        {
            foreach (var routine in routines.ToArray())
                if (routines.Contains(routine) && routine.endOfFrame == endOfFrame && routine.at <= Now)
                    Step(routine);
        }

        internal static void Step(Routine routine)
        {
            if (!routine.steps.MoveNext())
            {
                routines.Remove(routine);
                return;
            }
            routine.endOfFrame = routine.steps.Current is WaitForEndOfFrame;
            routine.at = routine.steps.Current is WaitForSeconds wait ? Now + wait.seconds : 0;
        }

        internal static void Call(Component component, string method, object value = null)
        {
            var found = component.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            try
            {
                found?.Invoke(component, found.GetParameters().Length == 0 ? null : new[] { value });
            }
            catch (TargetInvocationException e)
            {
                // As in Unity, a script's exception is logged and the frame goes on.
                Debug.Log(e.InnerException);
            }
        }

        internal static void Wake(GameObject gameObject)
        {
            if (loading || !gameObject.activeInHierarchy)
                return;
            foreach (var component in gameObject.components.ToArray())
                Wake(component);
            foreach (var child in gameObject.transform.children.ToArray())
                Wake(child.gameObject);
        }

        internal static void Wake(Component component)
        {
            if (!(component is MonoBehaviour behaviour))
                return;
            if (!behaviour.awoken)
            {
                behaviour.awoken = true;
                Call(behaviour, "Awake");
            }
            if (behaviour.enabled)
                Call(behaviour, "OnEnable");
        }

        internal static GameObject Copy(GameObject source, Transform parent)
        {
            var copy = new GameObject(source.name);
            copy.transform.parent = parent;
            copy.transform.position = source.transform.position;
            copy.activeSelf = source.activeSelf;
            foreach (var component in source.components.Skip(1))
            {
                // MemberwiseClone copies fields as they are, so a copied script still points at
                // the source's children and components; Unity's Instantiate remaps references
                // inside the copied hierarchy to the copy.
                var clone = (Component)component.Clone();
                clone.gameObject = copy;
                if (clone is MonoBehaviour behaviour)
                    behaviour.awoken = behaviour.started = false;
                copy.components.Add(clone);
            }
            foreach (var child in source.transform.children.ToArray())
                Copy(child.gameObject, copy.transform);
            Wake(copy);
            return copy;
        }

        internal static void Kill(GameObject gameObject)
        {
            foreach (var child in gameObject.transform.children.ToArray())
                Kill(child.gameObject);
            gameObject.transform.parent = null;
            objects.Remove(gameObject);
            routines.RemoveAll(r => r.owner.gameObject == gameObject);
            foreach (var behaviour in gameObject.components.OfType<MonoBehaviour>())
                if (behaviour.awoken)
                    Call(behaviour, "OnDestroy");
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    /// <summary>
    /// Nothing here scales time, so real seconds are plain seconds.
    /// </summary>
    public class WaitForSecondsRealtime : WaitForSeconds
    {
        public WaitForSecondsRealtime(float seconds) : base(seconds)
        {
        }
    }

    public class WaitForEndOfFrame
    {
    }

    public class ScriptableObject : Object
    {
    }
}
