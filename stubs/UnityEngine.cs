// Stand-in for the Unity engine (UnityEngine and UnityEngine.SceneManagement): only the members that
// the scripts in src/ and the host in example/ call. Engine.Frame runs one frame of the scene.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using N = System.Numerics;

namespace UnityEngine {

public struct Vector2 {
	public float x, y;
	public Vector2 (float x, float y){ this.x = x; this.y = y; }
}

public struct Vector3 {
	public float x, y, z;
	public Vector3 (float x, float y, float z){ this.x = x; this.y = y; this.z = z; }
	public static implicit operator N.Vector3 (Vector3 v) => new N.Vector3(v.x, v.y, v.z);
	public static implicit operator Vector3 (N.Vector3 v) => new Vector3(v.X, v.Y, v.Z);
	public static Vector3 zero => new Vector3();
	public static Vector3 up => new Vector3(0, 1, 0);
	public static Vector3 down => new Vector3(0, -1, 0);
	public static Vector3 forward => new Vector3(0, 0, 1);
	public static Vector3 operator + (Vector3 a, Vector3 b) => (N.Vector3)a + (N.Vector3)b;
	public static Vector3 operator - (Vector3 a, Vector3 b) => (N.Vector3)a - (N.Vector3)b;
	public static Vector3 operator - (Vector3 a) => -(N.Vector3)a;
	public static Vector3 operator * (Vector3 a, float d) => (N.Vector3)a * d;
	/// <summary>
	/// Compares exactly, unlike Unity, whose == treats vectors within a small tolerance as equal.
	/// </summary>
	public static bool operator == (Vector3 a, Vector3 b) => (N.Vector3)a == (N.Vector3)b;
	public static bool operator != (Vector3 a, Vector3 b) => !(a == b);
	public override bool Equals (object o) => o is Vector3 v && v == this;
	public override int GetHashCode () => ((N.Vector3)this).GetHashCode();
	public override string ToString () => $"({x:F1}, {y:F1}, {z:F1})";
	public static float Distance (Vector3 a, Vector3 b) => N.Vector3.Distance(a, b);
	public static Vector3 MoveTowards (Vector3 a, Vector3 b, float step){
		float d = Distance(a, b);
		return d <= step ? b : a + (b - a) * (step / d);
	}
}

public struct Quaternion {
	const float Deg = MathF.PI / 180;
	N.Quaternion q;
	Quaternion (N.Quaternion q){ this.q = q; }
	public static Quaternion identity => new Quaternion(N.Quaternion.Identity);
	public static Quaternion Euler (float x, float y, float z) => new Quaternion(N.Quaternion.CreateFromYawPitchRoll(y * Deg, x * Deg, z * Deg));
	public static Quaternion operator * (Quaternion a, Quaternion b) => new Quaternion(a.q * b.q);
	public static Vector3 operator * (Quaternion a, Vector3 v) => N.Vector3.Transform(v, a.q);
	public static Quaternion Inverse (Quaternion a) => new Quaternion(N.Quaternion.Inverse(a.q));
	public static float Angle (Quaternion a, Quaternion b) => MathF.Acos(MathF.Min(MathF.Abs(N.Quaternion.Dot(a.q, b.q)), 1)) * 2 / Deg;
	public static Quaternion RotateTowards (Quaternion a, Quaternion b, float step){
		float angle = Angle(a, b);
		return angle <= step ? b : new Quaternion(N.Quaternion.Slerp(a.q, b.q, step / angle));
	}
	public static Quaternion LookRotation (Vector3 forward){
		var f = N.Vector3.Normalize(forward);
		return Euler(MathF.Asin(-f.Y) / Deg, MathF.Atan2(f.X, f.Z) / Deg, 0);
	}
}

public struct Ray {
	public Vector3 origin, direction;
	public Ray (Vector3 origin, Vector3 direction){ this.origin = origin; this.direction = N.Vector3.Normalize(direction); }
	public Vector3 GetPoint (float distance) => origin + direction * distance;
}

public struct RaycastHit {
	public Vector3 point;
	public Transform transform;
}

public struct Rect {
	public float x, y, width, height;
}

public enum KeyCode { Escape, Q, Mouse0, Joystick1Button0, Joystick1Button1 }

public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

public class HideInInspector : Attribute {}

public class Object {
	public virtual string name { get; set; }

	public static void Destroy (Object o, float delay = 0){
		Engine.destroys.Add((Time.time + delay, o));
	}

	public static GameObject Instantiate (GameObject original, Vector3 position, Quaternion rotation){
		var copy = new GameObject(original.name + "(Clone)") { tag = original.tag };
		var map = new Dictionary<object, object> { [original] = copy };
		// Copies only this object's own components, unlike Unity, which also clones the child
		// objects under the original's transform; the print below is also this stub's own.
		copy.components = original.components.Select(c => map[c] = c.CopyTo(copy)).Cast<Component>().ToList();
		copy.transform = (Transform)map[original.transform];
		foreach (var c in copy.components){
			foreach (var f in c.GetType().GetFields(Engine.Members)){
				if (f.GetValue(c) is Object o && map.TryGetValue(o, out var mapped)) f.SetValue(c, mapped);
			}
		}
		copy.transform.position = position;
		copy.transform.rotation = rotation;
		Console.WriteLine($"Instantiate {copy.name} at {position}");
		return copy;
	}
}

public class GameObject : Object {
	internal List<Component> components = new();
	public string tag = "Untagged";
	public Transform transform;

	// A GameObject made with inScene false is a prefab: kept out of the scene, for Instantiate.
	public GameObject (string name, bool inScene = true){
		this.name = name;
		transform = AddComponent<Transform>();
		if (inScene) Engine.scene.Add(this);
	}

	public T AddComponent<T> () where T : Component, new(){
		var c = new T { gameObject = this };
		components.Add(c);
		return c;
	}

	public T GetComponent<T> () => components.OfType<T>().FirstOrDefault();

	/// <summary>
	/// options is ignored: a missing receiver is skipped silently, where Unity logs an error under
	/// RequireReceiver.
	/// </summary>
	public void SendMessage (string method, object value = null, SendMessageOptions options = default){
		foreach (var c in components.ToList()){
			var m = c.GetType().GetMethod(method, Engine.Members);
			if (m == null) continue;
			m.Invoke(c, m.GetParameters().Length == 1 ? new[] { value } : null);
		}
	}

	public static GameObject Find (string name) => Engine.scene.Find(g => g.name == name);
	public static GameObject FindGameObjectWithTag (string tag) => Engine.scene.Find(g => g.tag == tag);
}

public class Component : Object {
	public GameObject gameObject;
	public Transform transform => gameObject.transform;
	public override string name { get => gameObject.name; set => gameObject.name = value; }
	public string tag => gameObject.tag;
	public T GetComponent<T> () => gameObject.GetComponent<T>();
	public T[] GetComponents<T> () => gameObject.components.OfType<T>().ToArray();
	public void SendMessage (string method, object value = null, SendMessageOptions options = default) => gameObject.SendMessage(method, value, options);
	public void SendMessage (string method, SendMessageOptions options) => gameObject.SendMessage(method, null, options);

	internal Component CopyTo (GameObject g){
		var c = (Component)MemberwiseClone();
		c.gameObject = g;
		return c;
	}
}

public class Transform : Component {
	Transform parentTransform;
	Vector3 localPosition;
	Quaternion localRotation = Quaternion.identity;

	public Transform parent {
		get => parentTransform;
		set { var (p, r) = (position, rotation); parentTransform = value; position = p; rotation = r; }
	}

	public Vector3 position {
		get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
		set => localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
	}

	public Quaternion rotation {
		get => parent == null ? localRotation : parent.rotation * localRotation;
		set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
	}

	public void Translate (Vector3 v){ position += rotation * v; }
}

public class Behaviour : Component {
	public bool enabled = true;
	internal bool started;
}

public class MonoBehaviour : Behaviour {
	public void StartCoroutine (IEnumerator routine){
		if (routine.MoveNext()) Engine.After(routine.Current is WaitForSeconds w ? w.seconds : Time.deltaTime, () => StartCoroutine(routine));
	}

	public void Invoke (string method, float time){
		Engine.After(time, () => Engine.Call(this, method));
	}
}

public class WaitForSeconds {
	internal float seconds;
	public WaitForSeconds (float seconds){ this.seconds = seconds; }
}

public class WaitForFixedUpdate {}

public class Collider : Component {}

public class BoxCollider : Collider {
	public Vector3 size;

	// The distance along the ray to where it enters this box, or infinity.
	internal float Enter (Ray ray){
		// Treats the box as axis-aligned and centred on the transform, ignoring rotation and
		// scale, which Unity's BoxCollider takes into account.
		N.Vector3 o = ray.origin, inverse = N.Vector3.One / ray.direction, half = (N.Vector3)size / 2, centre = transform.position;
		N.Vector3 a = (centre - half - o) * inverse, b = (centre + half - o) * inverse, near = N.Vector3.Min(a, b), far = N.Vector3.Max(a, b);
		float enter = MathF.Max(near.X, MathF.Max(near.Y, near.Z)), leave = MathF.Min(far.X, MathF.Min(far.Y, far.Z));
		return enter >= 0 && enter <= leave ? enter : float.PositiveInfinity;
	}
}

public static class Physics {
	public static bool Raycast (Ray ray, out RaycastHit hit, float maxDistance){
		var colliders = Engine.scene.SelectMany(g => g.components).OfType<BoxCollider>();
		var (distance, nearest) = colliders.Select(c => (c.Enter(ray), c)).Append((float.PositiveInfinity, null)).MinBy(p => p.Item1);
		hit = new RaycastHit { point = ray.GetPoint(distance), transform = nearest?.transform };
		return distance <= maxDistance;
	}
}

public class Camera : Behaviour {
	public float fieldOfView = 60;
	public Rect rect = new Rect { width = 1, height = 1 };

	public Ray ScreenPointToRay (Vector3 pixel){
		float width = rect.width * Screen.width, height = rect.height * Screen.height, scale = MathF.Tan(fieldOfView * MathF.PI / 360);
		float x = (pixel.x - rect.x * Screen.width) / width * 2 - 1, y = (pixel.y - rect.y * Screen.height) / height * 2 - 1;
		return new Ray(transform.position, transform.rotation * new Vector3(x * scale * width / height, y * scale, 1));
	}
}

public static class Screen {
	public static int width = 1920, height = 1080;
}

public class AudioClip : Object {}

public class AudioSource : Behaviour {
	public float volume = 1;
	public AudioClip clip;
	public void Play (){ PlayOneShot(clip); }
	public void PlayOneShot (AudioClip c){ Console.WriteLine($"{name} sound {c.name}"); }
}

public class Animation : Behaviour {
	string playing;

	public void Play (string clip){
		if (clip != playing) Console.WriteLine($"{name} animation {clip}");
		playing = clip;
	}

	public bool IsPlaying (string clip) => clip == playing;
}

// Walks straight to its destination, with no obstacles.
public class NavMeshAgent : Behaviour {
	public Vector3 destination, velocity;
	public float speed;

	void Start (){ destination = transform.position; }

	void Update (){
		var from = transform.position;
		transform.position = Vector3.MoveTowards(from, new Vector3(destination.x, from.y, destination.z), speed * Time.deltaTime);
		velocity = (transform.position - from) * (1 / Time.deltaTime);
	}
}

public static class Time {
	public static float time { get; internal set; }
	/// <summary>
	/// Fixed at 0.02 seconds, where Unity's deltaTime varies with each frame's real duration.
	/// </summary>
	public static float deltaTime => 0.02f;
}

public static class Random {
	static System.Random random = new();
	public static void InitState (int seed){ random = new System.Random(seed); }
	public static int Range (int min, int max) => random.Next(min, max);
}

public static class Input {
	internal static HashSet<KeyCode> pressed = new();
	public static void Press (KeyCode key){ pressed.Add(key); }
	public static bool GetKeyDown (KeyCode key) => pressed.Contains(key);
	public static bool GetMouseButtonDown (int button) => pressed.Contains(KeyCode.Mouse0 + button);
}

public static class Application {
	public static int targetFrameRate;
	public static bool isPlaying = true;
	/// <summary>
	/// Sets isPlaying false so the example's loop ends; in Unity isPlaying is read-only and Quit is
	/// ignored in the editor.
	/// </summary>
	public static void Quit (){ Console.WriteLine("Quit"); isPlaying = false; }
}

public static class Handheld {
	public static void Vibrate (){ Console.WriteLine("Vibrate"); }
}

public static class Engine {
	internal const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
	internal static List<GameObject> scene = new();
	internal static List<(float at, Action run)> timers = new();
	internal static List<(float at, Object target)> destroys = new();

	internal static void Call (Behaviour b, string method){ b.GetType().GetMethod(method, Members)?.Invoke(b, null); }

	internal static void After (float delay, Action run){ timers.Add((Time.time + delay, run)); }

	public static void Frame (){
		Time.time += Time.deltaTime;
		var behaviours = scene.SelectMany(g => g.components).OfType<Behaviour>().ToList();
		foreach (var b in behaviours.Where(b => !b.started)){ b.started = true; Call(b, "Start"); }
		// Start and Update run on every behaviour in the scene, enabled or not, where Unity calls
		// neither on disabled behaviours.
		foreach (var b in behaviours) Call(b, "Update");
		foreach (var t in timers.Where(t => t.at <= Time.time).ToList()){
			timers.Remove(t);
			t.run();
		}
		foreach (var d in destroys.Where(d => d.at <= Time.time).ToList()){
			destroys.Remove(d);
			if (d.target is GameObject g) scene.Remove(g);
			else if (d.target is Component c) c.gameObject.components.Remove(c);
		}
		Input.pressed.Clear();
	}
}
}

namespace UnityEngine.SceneManagement {

public static class SceneManager {
	public static Dictionary<string, Action> layouts = new();

	public static void LoadScene (string name){
		Engine.scene.Clear();
		Engine.timers.Clear();
		Engine.destroys.Clear();
		Console.WriteLine($"Scene {name}");
		// The new scene is built at once, inside this call, while Unity finishes a LoadScene on
		// the next frame.
		layouts[name]();
	}
}
}
