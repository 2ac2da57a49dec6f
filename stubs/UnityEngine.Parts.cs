// Stand-in for Unity's values, assets, components and services (UnityEngine with .UI, .Events,
// .Rendering and .SceneManagement) as the game's scripts call them. Not Unity's code. There is no
// renderer, speaker or physics simulation: the screen's text and the sounds are printed, and a
// ray is cast against boxes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public float magnitude => MathF.Sqrt(x * x + y * y + z * z);

        public float this[int axis]
        {
            // Any axis other than 0 or 1 reads and writes z here, where Unity throws for an index
            // outside 0 to 2.
            get => axis == 0 ? x : axis == 1 ? y : z;
            set
            {
                if (axis == 0) x = value;
                else if (axis == 1) y = value;
                else z = value;
            }
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

        public static Vector3 operator *(Vector3 a, float b) => new Vector3(a.x * b, a.y * b, a.z * b);

        public override string ToString() => $"({x:0.00}, {y:0.00}, {z:0.00})";
    }

    public struct Quaternion
    {
        public float x, y, z, w;
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) => Math.Min(Math.Max(value, min), max);
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();

        /// <summary>
        /// The upper bound is left out.
        /// </summary>
        public static int Range(int min, int max) => random.Next(min, max);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    /// <summary>
    /// Kept in a file in the working folder, so that saved values last from one run to the next.
    /// </summary>
    public static class PlayerPrefs
    {
        const string FileName = "playerprefs.txt";
        static Dictionary<string, string> prefs;

        static Dictionary<string, string> Prefs => prefs ??= File.Exists(FileName) ? File.ReadAllLines(FileName).Select(l => l.Split('\t')).ToDictionary(p => p[0], p => p[1]) : new Dictionary<string, string>();

        public static string GetString(string key, string defaultValue) => Prefs.TryGetValue(key, out var value) ? value : defaultValue;

        public static int GetInt(string key, int defaultValue) => int.TryParse(GetString(key, null), out var value) ? value : defaultValue;

        public static void SetString(string key, string value)
        {
            Prefs[key] = value;
            // The file is rewritten on every set, where Unity keeps changes in memory until Save
            // is called or the application quits.
            File.WriteAllLines(FileName, Prefs.Select(p => p.Key + "\t" + p.Value));
        }

        public static void SetInt(string key, int value) => SetString(key, value.ToString());

        public static void DeleteAll()
        {
            Prefs.Clear();
            File.Delete(FileName);
        }
    }

    public static class Application
    {
        /// <summary>
        /// The game's version setting.
        /// </summary>
        public static string version = "1.0.0";

        /// <summary>
        /// Only logs the link; Unity opens it in the system's browser.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("Opening " + url);
    }

    public class Texture2D : Object
    {
    }

    public class AudioClip : Object
    {
    }

    public class PhysicMaterial : Object
    {
    }

    public class Material : Object
    {
        public Texture2D mainTexture;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1;

        public void PlayOneShot(AudioClip sound) => Debug.Log(gameObject.name + " plays " + sound.name);
    }

    public class ParticleSystem : Component
    {
        public void Play() => Debug.Log(gameObject.name + " emits");
    }

    public class MeshRenderer : Component
    {
        public Material material = new Material();
        public ShadowCastingMode shadowCastingMode;
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity, angularVelocity;
        public float drag;
        public bool freezeRotation;

        /// <summary>
        /// Torque goes straight into the angular velocity, ignoring mass, inertia and time step,
        /// unlike Unity's physics.
        /// </summary>
        public void AddTorque(Vector3 torque) => angularVelocity += torque;
    }

    /// <summary>
    /// A box of the given size around its object's position.
    /// </summary>
    public class Collider : Component
    {
        public Vector3 size = new Vector3(1, 1, 1);
        public PhysicMaterial material;
    }

    public class CapsuleCollider : Collider
    {
    }

    public class Animator : Component
    {
        /// <summary>
        /// Stores nothing here, unlike Unity, which sets the parameter for the animator's state
        /// machine.
        /// </summary>
        public void SetFloat(string name, float value)
        {
        }
    }

    public struct Ray
    {
        public Vector3 origin, direction;
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Takes the first enabled, active camera found, where Unity takes one tagged MainCamera.
        /// </summary>
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.activeInHierarchy);

        /// <summary>
        /// A pinhole looking down -z, the track's way, on an 800 x 600 screen 60 degrees high.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 point)
        {
            // The direction is not normalized, unlike a Unity Ray's, so its length grows away from
            // the centre; the screen centre (400, 300) gives (0, 0, -1).
            return new Ray { origin = transform.position, direction = new Vector3((point.x - 400) / 520, (point.y - 300) / 520, -1) };
        }
    }

    public static class Physics
    {
        /// <summary>
        /// The nearest active collider that the ray enters; one that holds the ray's origin is not hit.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hit)
        {
            hit = default;
            float best = float.MaxValue;
            foreach (var collider in Object.FindObjectsOfType<Collider>().Where(c => c.gameObject.activeInHierarchy))
            {
                float near = 0, far = best;
                var normal = new Vector3();
                for (int axis = 0; axis < 3; axis++)
                {
                    float low = collider.transform.position[axis] - collider.size[axis] / 2, high = low + collider.size[axis];
                    float from = (low - ray.origin[axis]) / ray.direction[axis], to = (high - ray.origin[axis]) / ray.direction[axis];
                    if (from > to)
                        (from, to) = (to, from);
                    if (from > near)
                    {
                        near = from;
                        normal = new Vector3();
                        normal[axis] = -Math.Sign(ray.direction[axis]);
                    }
                    far = Math.Min(far, to);
                }
                if (near > 0 && near <= far)
                {
                    best = near;
                    hit = new RaycastHit { point = ray.origin + ray.direction * near, normal = normal };
                }
            }
            return best < float.MaxValue;
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        On,
        ShadowsOnly
    }
}

namespace UnityEngine.UI
{
    public class Slider : Behaviour
    {
        public float value;
    }

    public class RawImage : Behaviour
    {
        public Texture2D texture;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> calls = new List<UnityAction>();

        public void AddListener(UnityAction call) => calls.Add(call);

        public void Invoke() => calls.ForEach(c => c());
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>
        /// The host's part: what builds each scene, by build index.
        /// </summary>
        public static readonly Dictionary<int, Action> scenes = new Dictionary<int, Action>();

        /// <summary>
        /// Destroys the open scene's objects, builds the scene and then wakes it.
        /// </summary>
        public static void LoadScene(int sceneBuildIndex)
        {
            Engine.Attach();
            foreach (var gameObject in Engine.objects.Where(o => o.transform.parent == null).ToArray())
                Engine.Kill(gameObject);
            Engine.doomed.Clear();
            Engine.loading = true;
            scenes[sceneBuildIndex]();
            Engine.loading = false;
            foreach (var gameObject in Engine.objects.Where(o => o.transform.parent == null).ToArray())
                Engine.Wake(gameObject);
        }
    }
}
