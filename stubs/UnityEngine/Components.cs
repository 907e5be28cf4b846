// Stand-in for the Unity engine: Camera, Physics with SphereCollider, renderers and materials, audio, Animator.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Imitates a handful of engine components with far less behavior than Unity's: the camera maps
    /// points only through a perspective projection built from fieldOfView and has no orthographic
    /// mode, Physics.Raycast can only hit SphereColliders and takes no layer mask, AudioSource only
    /// logs instead of playing sound, and Animator plays lists of timed events added by the host in
    /// place of a state machine.
    /// </summary>
    public sealed class Camera : Behaviour
    {
        public float fieldOfView = 60f;

        public static Camera main
        {
            get
            {
                foreach (Component c in Engine.components)
                    if (c is Camera cam && !cam.destroyed && cam.isActiveAndEnabled && cam.gameObject.tag == "MainCamera")
                        return cam;
                return null;
            }
        }

        public float aspect { get { return (float)Screen.width / Screen.height; } }
        float TanHalf { get { return Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }

        // Screen pixels (origin bottom-left) at depth z along the view direction -> world.
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            float nx = p.x / Screen.width * 2f - 1f, ny = p.y / Screen.height * 2f - 1f, t = TanHalf;
            var local = new Vector3(nx * t * aspect * p.z, ny * t * p.z, p.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 w)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (w - transform.position);
            float t = TanHalf, z = local.z == 0f ? 1e-6f : local.z;
            return new Vector3((local.x / (z * t * aspect) + 1f) * 0.5f * Screen.width, (local.y / (z * t) + 1f) * 0.5f * Screen.height, local.z);
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;
    }

    public sealed class SphereCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
        public Transform transform { get { return collider == null ? null : collider.transform; } }
    }

    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity)
        {
            return Raycast(origin, direction, out RaycastHit hit, maxDistance);
        }

        // Nearest enabled SphereCollider of an active object in front of the origin (a ray starting
        // inside a collider does not hit it).
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity)
        {
            hitInfo = default(RaycastHit);
            Vector3 d = direction.normalized;
            if (d == Vector3.zero)
                return false;
            float best = maxDistance;
            bool found = false;
            foreach (Component comp in Engine.components)
            {
                if (!(comp is SphereCollider s) || s.destroyed || !s.enabled || !s.gameObject.activeInHierarchy)
                    continue;
                Vector3 c = s.transform.TransformPoint(s.center), ls = s.transform.lossyScale;
                float r = s.radius * Mathf.Max(Mathf.Abs(ls.x), Mathf.Max(Mathf.Abs(ls.y), Mathf.Abs(ls.z)));
                Vector3 oc = origin - c;
                float b = Vector3.Dot(oc, d), disc = b * b - (Vector3.Dot(oc, oc) - r * r);
                if (disc < 0f)
                    continue;
                float t = -b - Mathf.Sqrt(disc);
                if (t < 0f || t > best)
                    continue;
                best = t;
                found = true;
                Vector3 p = origin + d * t;
                hitInfo = new RaycastHit { point = p, normal = (p - c).normalized, distance = t, collider = s };
            }
            return found;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public Material() { colors["_Color"] = Color.white; }
        public Material(Material source)
        {
            name = source.name;
            foreach (var pair in source.colors)
                colors[pair.Key] = pair.Value;
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public void SetColor(string propertyName, Color value) { colors[propertyName] = value; }
        public Color GetColor(string propertyName) { return colors.TryGetValue(propertyName, out Color c) ? c : new Color(0, 0, 0, 0); }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        internal Material materialField;

        public Material material
        {
            get { return materialField ?? (materialField = new Material()); }
            set { materialField = value; }
        }
    }

    public sealed class MeshRenderer : Renderer { }

    public sealed class AudioClip : Object { }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume { get; set; } = 1f;

        public void PlayOneShot(AudioClip clip)
        {
            if (clip == null)
                Debug.LogError("PlayOneShot was called with a null AudioClip.");
            else if (isActiveAndEnabled)
                Debug.Log("Sound: " + clip.name);
        }

        /// <summary>
        /// Stop has an empty body in this stub, whereas Unity's stops the source's playback.
        /// </summary>
        public void Stop() { }
    }

    public sealed class AnimationEvent
    {
        public float time;
        public string functionName;
    }

    // Clips are lists of timed events added by the host; a trigger with a clip plays it from 0.
    public sealed class Animator : Behaviour
    {
        readonly Dictionary<string, AnimationEvent[]> clips = new Dictionary<string, AnimationEvent[]>();
        AnimationEvent[] playing;
        float clipTime;
        int next, playId;

        public void AddClip(string trigger, params AnimationEvent[] events)
        {
            clips[trigger] = events.OrderBy(e => e.time).ToArray();
        }

        /// <summary>
        /// Unlike Unity, where a trigger is a parameter that the state machine's transitions
        /// consume, this restarts the matching clip at once from time 0, even if it is already
        /// playing; a name with no clip leaves nothing playing.
        /// </summary>
        public void SetTrigger(string name)
        {
            playId++;
            clips.TryGetValue(name, out playing);
            clipTime = 0f;
            next = 0;
        }

        internal void Advance(float dt)
        {
            if (playing == null || destroyed || !isActiveAndEnabled)
                return;
            clipTime += dt;
            int id = playId;
            while (id == playId && next < playing.Length && playing[next].time <= clipTime && isActiveAndEnabled)
                gameObject.SendMessage(playing[next++].functionName);
            if (id == playId && next >= playing.Length)
                playing = null;
        }
    }
}
