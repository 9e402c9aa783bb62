// Stand-in for the Unity engine: the members that src/ and example/ call, a frame loop that the
// host drives (Engine), plain box physics, and input, sound, GUI and prefs in memory.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using static System.Math;

namespace UnityEngine
{
	public class SerializeField : System.Attribute { }
	public enum KeyCode { Space, Escape, LeftAlt, Mouse0 }

	public struct Vector2
	{
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
		public float sqrMagnitude => x * x + y * y;
		public float magnitude => (float)Sqrt(sqrMagnitude);
		public Vector2 normalized => magnitude > 0 ? this * (1 / magnitude) : this;
		public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y);
		public static Vector2 operator -(Vector2 a, Vector2 b) => new(a.x - b.x, a.y - b.y);
		public static Vector2 operator *(Vector2 a, float f) => new(a.x * f, a.y * f);
		public static implicit operator Vector3(Vector2 v) => new(v.x, v.y, 0);
		public static implicit operator Vector2(Vector3 v) => new(v.x, v.y);
		public static float Dot(Vector2 a, Vector2 b) => a.x * b.x + a.y * b.y;
		public static float Angle(Vector2 a, Vector2 b) => (float)(Abs(Atan2(a.x * b.y - a.y * b.x, Dot(a, b))) * 180 / PI);
		public static Vector2 ClampMagnitude(Vector2 v, float max) => v.magnitude > max ? v.normalized * max : v;
	}

	public struct Vector3
	{
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 forward => new(0, 0, 1);
		public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator *(Vector3 a, float f) => new(a.x * f, a.y * f, a.z * f);
		public static Vector3 Cross(Vector3 a, Vector3 b) => new(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
	}

	// Turns about z only.
	public struct Quaternion
	{
		float degrees;
		public static Quaternion identity => new();
		public static Quaternion Euler(Vector3 euler) => new() { degrees = euler.z };
		public Vector3 eulerAngles => new(0, 0, (degrees % 360 + 360) % 360);
		public static Quaternion operator *(Quaternion a, Quaternion b) => new() { degrees = a.degrees + b.degrees };
		public static Vector3 operator *(Quaternion q, Vector3 v)
		{
			float c = (float)Cos(q.degrees * PI / 180), s = (float)Sin(q.degrees * PI / 180);
			return new Vector3(v.x * c - v.y * s, v.x * s + v.y * c, v.z);
		}
	}

	public struct Rect
	{
		public float x, y, width, height;
		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
		public bool Contains(Vector2 p) => p.x >= x && p.x < x + width && p.y >= y && p.y < y + height;
	}

	public static class Mathf
	{
		public static float Sign(float f) => f >= 0 ? 1 : -1;
	}

	public static class Random
	{
		static System.Random random = new System.Random();
		public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
	}

	public class Object
	{
		public string name;
		public static T FindObjectOfType<T>() where T : Object => Engine.All<T>().FirstOrDefault();
		public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
		{
			// Components are cloned field by field, children are skipped and no Awake or Start
			// runs on the copy; Unity copies the hierarchy, calls Awake at once and calls Start
			// before the first Update.
			GameObject copy = new GameObject(original.name + "(Clone)");
			// All but the Transform, the first.
			foreach(Component c in original.components.Skip(1))
			{
				copy.Add(c.Copy());
			}
			copy.transform.position = position;
			copy.transform.rotation = rotation;
			return copy;
		}
	}

	public class GameObject : Object
	{
		internal List<Component> components = [];
		public Transform transform;
		public bool activeSelf { get; private set; } = true;
		public GameObject(string name)
		{
			this.name = name;
			transform = AddComponent<Transform>();
			Engine.objects.Add(this);
		}
		public void SetActive(bool value) => activeSelf = value;
		public T AddComponent<T>() where T : Component, new() => Add(new T());
		internal T Add<T>(T component) where T : Component
		{
			component.gameObject = this;
			components.Add(component);
			return component;
		}
		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
	}

	public class Component : Object
	{
		public GameObject gameObject;
		public Transform transform => gameObject.transform;
		public T GetComponent<T>() => gameObject.GetComponent<T>();
		internal Component Copy() => (Component)MemberwiseClone();
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
		public void StartCoroutine(IEnumerator routine) => Engine.Resume(routine);
	}

	public class Transform : Component
	{
		/// <summary>
		/// This is a plain field: setting it keeps localPosition, so the world position moves,
		/// whereas Unity's parent setter keeps the world position.
		/// </summary>
		public Transform parent;
		public Vector3 localPosition;
		public Quaternion localRotation;
		// Only a root's position and rotation are set; a child's are read.
		public Vector3 position
		{
			get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
			set => localPosition = value;
		}
		public Quaternion rotation
		{
			get => parent == null ? localRotation : parent.rotation * localRotation;
			set => localRotation = value;
		}
		// In the object's own space.
		public void Translate(Vector3 translation) => position += rotation * translation;
		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion turn = Quaternion.Euler(new Vector3(0, 0, angle));
			position = point + turn * (position - point);
			rotation = turn * rotation;
		}
	}

	public class Rigidbody2D : Component
	{
		public Vector2 velocity;
		public bool isKinematic;
		internal Vector2 force;
		internal List<BoxCollider2D> contacts = [];
		public void AddForce(Vector2 f) => force += f;
	}

	public class BoxCollider2D : Behaviour
	{
		public Vector2 size = new(1, 1);
	}

	// Holds anchor, in the body's own space, at distance from connectedAnchor.
	public class SpringJoint2D : Behaviour
	{
		public Vector2 anchor, connectedAnchor;
		public float distance;
	}

	public class Collision2D
	{
		public GameObject gameObject;
	}

	public struct RaycastHit2D
	{
		public Vector2 point;
		public BoxCollider2D collider;
		public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
	}

	public static class Physics2D
	{
		public static Vector2 gravity = new(0, -9.81f);

		// The nearest box that the segment enters; one that holds its start is skipped.
		public static RaycastHit2D Linecast(Vector2 start, Vector2 end)
		{
			RaycastHit2D nearest = new();
			float nearestEnter = 1;
			Vector2 d = end - start;
			foreach(BoxCollider2D box in Engine.All<BoxCollider2D>())
			{
				Vector2 lo = (Vector2)box.transform.position - box.size * 0.5f, hi = lo + box.size;
				float x0 = (lo.x - start.x) / d.x, x1 = (hi.x - start.x) / d.x, y0 = (lo.y - start.y) / d.y, y1 = (hi.y - start.y) / d.y;
				float enter = Max(Min(x0, x1), Min(y0, y1));
				if(enter >= 0 && enter <= Min(Max(x0, x1), Max(y0, y1)) && enter <= nearestEnter)
				{
					nearestEnter = enter;
					nearest = new RaycastHit2D { point = start + d * enter, collider = box };
				}
			}
			return nearest;
		}

		internal static void Step()
		{
			foreach(Rigidbody2D body in Engine.All<Rigidbody2D>().Where(b => !b.isKinematic))
			{
				Transform t = body.transform;
				body.velocity += (gravity + body.force) * Time.fixedDeltaTime;
				body.force = new();
				t.position += (Vector3)(body.velocity * Time.fixedDeltaTime);
				SpringJoint2D joint = body.GetComponent<SpringJoint2D>();
				if(joint != null && joint.enabled)
				{
					Vector2 d = (Vector2)(t.position + t.rotation * joint.anchor) - joint.connectedAnchor, n = d.normalized;
					t.position += (Vector3)(n * (joint.distance - d.magnitude));
					body.velocity -= n * Vector2.Dot(body.velocity, n);
				}
				BoxCollider2D box = body.GetComponent<BoxCollider2D>();
				List<BoxCollider2D> touching = [];
				// Disabled colliders still collide here and in Linecast; Unity ignores them.
				foreach(BoxCollider2D other in Engine.All<BoxCollider2D>().Where(o => o.gameObject != body.gameObject))
				{
					Vector2 gap = t.position - other.transform.position;
					float px = (box.size.x + other.size.x) / 2 - Abs(gap.x), py = (box.size.y + other.size.y) / 2 - Abs(gap.y);
					// Boxes within 0.01 still touch, so a body at rest keeps its contact.
					if(px < -0.01f || py < -0.01f)
					{
						continue;
					}
					if(px > 0 && py > 0)
					{
						t.position += px < py ? new Vector3(px * Mathf.Sign(gap.x), 0, 0) : new Vector3(0, py * Mathf.Sign(gap.y), 0);
						body.velocity = new();
					}
					touching.Add(other);
					if(!body.contacts.Contains(other))
					{
						Engine.Send("OnCollisionEnter2D", body.gameObject, new Collision2D { gameObject = other.gameObject });
					}
				}
				body.contacts = touching;
			}
		}
	}

	public class LineRenderer : Component
	{
		public Vector3[] points = [];
		public void SetVertexCount(int count) => System.Array.Resize(ref points, count);
		public void SetPosition(int index, Vector3 position) => points[index] = position;
	}

	public class Sprite : Object { }
	public class Texture : Object { }
	public class AudioClip : Object { }
	public class GUIStyle { }

	public class SpriteRenderer : Component
	{
		public Sprite sprite;
	}

	public class AudioSource : Behaviour
	{
		public AudioClip lastPlayed;
		/// <summary>
		/// Plays nothing and only records the clip, unlike Unity.
		/// </summary>
		public void PlayOneShot(AudioClip clip) => lastPlayed = clip;
	}

	public class GUIText : Behaviour
	{
		public string text;
	}

	public class Camera : Behaviour
	{
		/// <summary>
		/// Any camera on an active object counts, unlike Unity, which returns the first enabled
		/// camera tagged MainCamera.
		/// </summary>
		public static Camera main => Object.FindObjectOfType<Camera>();
	}

	public class WaitForSeconds
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	// Set by the host.
	public static class Screen
	{
		public static int width = 800, height = 480;
	}

	public static class Input
	{
		public static bool anyKeyDown;
		public static int touchCount;
		public static List<KeyCode> keys = [];
		public static bool GetKey(KeyCode key) => keys.Contains(key);
	}

	public static class GUI
	{
		// The host's click of this frame, y from the top.
		public static Vector2? click;
		/// <summary>
		/// Draws nothing and ignores image and style; it is true whenever this frame's click lies
		/// in the rectangle, while Unity returns true on mouse release inside it.
		/// </summary>
		public static bool Button(Rect position, Texture image, GUIStyle style) => click.HasValue && position.Contains(click.Value);
	}

	public static class Time
	{
		/// <summary>
		/// Every frame lasts exactly 1/60 s and runs one physics step; Unity's deltaTime varies and
		/// its default fixed step is 0.02 s.
		/// </summary>
		public static float deltaTime = 1 / 60f, fixedDeltaTime = 1 / 60f, time;
	}

	public static class PlayerPrefs
	{
		/// <summary>
		/// Memory only, so values are gone when the process ends; Unity keeps them between runs.
		/// </summary>
		static Dictionary<string, int> values = [];
		public static int GetInt(string key) => values.TryGetValue(key, out int value) ? value : 0;
		public static void SetInt(string key, int value) => values[key] = value;
	}

	// The files under Resources/ beside the program, named by file name.
	public static class Resources
	{
		static string PathOf(string path) => Path.Combine(System.AppContext.BaseDirectory, "Resources", path);
		/// <summary>
		/// Only a .png file is found, giving an empty object named after the path's last part;
		/// Unity loads the real asset of any supported type.
		/// </summary>
		public static T Load<T>(string path) where T : Object, new() => File.Exists(PathOf(path) + ".png") ? new T { name = Path.GetFileName(path) } : null;
		public static T[] LoadAll<T>(string path) where T : Object, new() => Directory.GetFiles(PathOf(path)).Select(f => new T { name = Path.GetFileNameWithoutExtension(f) }).ToArray();
	}

	public static class Application
	{
		public static void LoadLevel(int index) => Engine.pendingLevel = index;
		public static void Quit() => Engine.quit = true;
	}

	// The host's side of the engine: the scene, its builders and the frame loop.
	public static class Engine
	{
		public static List<GameObject> objects = [];
		public static List<System.Action> levels = [];
		public static bool quit;
		internal static int pendingLevel = -1;
		static List<(IEnumerator routine, float at)> routines = [];

		internal static List<T> All<T>() => objects.Where(g => g.activeSelf).SelectMany(g => g.components.OfType<T>()).ToList();

		// Private methods too, as Unity finds them.
		internal static void Send(string message, GameObject target = null, params object[] arguments)
		{
			// Disabled behaviours still receive every message, unlike Unity, which skips Update
			// and the other per-frame calls for them.
			foreach(MonoBehaviour script in All<MonoBehaviour>().Where(s => target == null || s.gameObject == target))
			{
				script.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(script, arguments);
			}
		}

		internal static void Resume(IEnumerator routine)
		{
			if(routine.MoveNext())
			{
				// Null waits a frame; the slack absorbs float sums of deltaTime.
				routines.Add((routine, Time.time + (routine.Current is WaitForSeconds wait ? wait.seconds - 0.0001f : 0)));
			}
		}

		public static void Load(int level)
		{
			pendingLevel = -1;
			objects.Clear();
			routines.Clear();
			levels[level]();
			Send("Awake");
			Send("Start");
		}

		public static void Frame()
		{
			Time.time += Time.deltaTime;
			Send("FixedUpdate");
			Physics2D.Step();
			Send("Update");
			foreach(var due in routines.Where(r => r.at < Time.time).ToList())
			{
				routines.Remove(due);
				Resume(due.routine);
			}
			Send("LateUpdate");
			Send("OnGUI");
			if(pendingLevel >= 0)
			{
				Load(pendingLevel);
			}
		}
	}
}
