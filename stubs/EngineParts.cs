// Stand-in for the Unity engine's assets, sound, drawing and 2D physics components (UnityEngine,
// UnityEngine.Rendering). Plain: they hold their values. Physics is not simulated: bodies move only
// when a script moves them; after each step the trigger overlaps of boxes are reported.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Holds values for sprites, sound, renderers, 2D bodies, colliders and joints without
    /// simulating them; after each Engine.PhysicsStep the box colliders compare overlaps with the
    /// previous step and send trigger enter and exit calls through Engine.Call.
    /// </summary>
    public class Texture2D : Object
    {
        public Texture2D(int width, int height) { }
    }

    public class Sprite : Object
    {
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { rect = rect };
    }

    public class Material : Object { }
    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool isPlaying { get; private set; }
        /// <summary>The clip that the last Play or PlayOneShot started.</summary>
        public AudioClip LastPlayed { get; private set; }
        public void Play()
        {
            isPlaying = true;
            // isPlaying never turns false again in this stub, unlike Unity, where it clears when
            // the clip ends or is stopped.
            LastPlayed = clip;
        }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material material { get; set; }
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; }
        public bool receiveShadows { get; set; } = true;
    }
    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }
    public class TrailRenderer : Renderer
    {
        public bool emitting { get; set; } = true;
    }
    public class LineRenderer : Renderer
    {
        private Vector3[] points = new Vector3[0];
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public int numCornerVertices { get; set; }
        public int numCapVertices { get; set; }
        public bool loop { get; set; }
        public int positionCount
        {
            get => points.Length;
            set => System.Array.Resize(ref points, System.Math.Max(0, value));
        }
        public void SetPosition(int index, Vector3 position) => points[index] = position;
    }

    public enum RigidbodyType2D { Dynamic, Kinematic, Static }
    public enum ForceMode2D { Force, Impulse }
    public enum CollisionDetectionMode2D { Discrete, Continuous }
    public enum RigidbodyConstraints2D { FreezeRotation }
    public enum JointBreakAction2D { Ignore, CallbackOnly, Disable, Destroy }

    public class Rigidbody2D : Component
    {
        public RigidbodyType2D bodyType { get; set; }
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float gravityScale { get; set; } = 1f;
        public Vector2 velocity { get; set; }
        public RigidbodyConstraints2D constraints { get; set; }
        public CollisionDetectionMode2D collisionDetectionMode { get; set; }
        public Vector2 position { get => transform.position; set => transform.position = new Vector3(value.x, value.y, transform.position.z); }
        /// <summary>
        /// Moves the object at once in this stub, unlike Unity, which moves the body during the
        /// next physics step.
        /// </summary>
        public void MovePosition(Vector2 target) => position = target;
        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            // Force mode changes nothing in this stub, unlike Unity, which adds the force to
            // velocity over each physics step.
            if (mode == ForceMode2D.Impulse && bodyType == RigidbodyType2D.Dynamic) { velocity += force / mass; }
        }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
    }

    /// <summary>A box centred on its object, whose overlaps with trigger boxes are reported to the body's scripts.</summary>
    public class BoxCollider2D : Collider2D
    {
        private static readonly HashSet<(BoxCollider2D, BoxCollider2D)> touching = new HashSet<(BoxCollider2D, BoxCollider2D)>();
        public Vector2 size { get; set; } = new Vector2(1, 1);
        public Vector2 offset { get; set; }

        static BoxCollider2D() { Engine.PhysicsStep += ReportTriggers; }

        private bool Live => this && enabled && gameObject.activeInHierarchy && !gameObject.UnderPrefabHolder;
        private bool Overlaps(BoxCollider2D other)
        {
            Vector2 a = (Vector2)transform.position + offset, b = (Vector2)other.transform.position + other.offset;
            return Mathf.Abs(a.x - b.x) * 2 < size.x * transform.localScale.x + other.size.x * other.transform.localScale.x
                && Mathf.Abs(a.y - b.y) * 2 < size.y * transform.localScale.y + other.size.y * other.transform.localScale.y;
        }
        private static void ReportTriggers()
        {
            List<BoxCollider2D> boxes = Object.FindObjectsByType<BoxCollider2D>(FindObjectsSortMode.None).Where(b => b.Live).ToList();
            foreach (BoxCollider2D body in boxes.Where(b => b.GetComponent<Rigidbody2D>()))
            {
                foreach (BoxCollider2D trigger in boxes.Where(t => t.isTrigger && t.gameObject != body.gameObject))
                {
                    bool overlaps = body.Overlaps(trigger);
                    if (overlaps == touching.Contains((body, trigger))) { continue; }
                    if (overlaps) { touching.Add((body, trigger)); }
                    else { touching.Remove((body, trigger)); }
                    // Only the body's scripts hear the change here, and no OnTriggerStay2D is
                    // sent; Unity also messages the trigger's object.
                    foreach (MonoBehaviour script in body.GetComponents<MonoBehaviour>())
                    {
                        Engine.Call(script, overlaps ? "OnTriggerEnter2D" : "OnTriggerExit2D", trigger);
                    }
                }
            }
            touching.RemoveWhere(pair => !pair.Item1.Live || !pair.Item2.Live);
        }
    }

    public class Joint2D : Behaviour
    {
        public Rigidbody2D connectedBody { get; set; }
        public float breakForce { get; set; } = float.PositiveInfinity;
        public JointBreakAction2D breakAction { get; set; } = JointBreakAction2D.Destroy;
    }
    public class SpringJoint2D : Joint2D
    {
        public bool autoConfigureDistance { get; set; } = true;
        public float distance { get; set; } = 1f;
        public float dampingRatio { get; set; }
        public float frequency { get; set; } = 1f;
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
}
