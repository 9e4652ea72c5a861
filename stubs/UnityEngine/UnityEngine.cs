// Stand-in for Unity's engine (assembly UnityEngine), not Unity itself: only the members that the project's
// code calls, doing that work in-process, plus what the player needs (settable platform, folders and network,
// Application.hasQuit, and MonoBehaviour.PlayFrame, which plays one frame). See ../shared/DESIGN.md.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		WindowsEditor,
		WindowsPlayer,
		IPhonePlayer,
		Android
	}

	public enum NetworkReachability
	{
		NotReachable,
		ReachableViaCarrierDataNetwork,
		ReachableViaLocalAreaNetwork
	}

	public class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName)
		{
		}
	}

	public struct Vector3
	{
		public static readonly Vector3 one = new Vector3(1f, 1f, 1f);

		public float x, y, z;

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}
	}

	public struct Vector4
	{
		public float x, y, z, w;
	}

	public struct Quaternion
	{
		public static readonly Quaternion identity = new Quaternion { w = 1f };

		public float x, y, z, w;
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}

		public static void LogWarning(object message)
		{
			Console.WriteLine(message);
		}

		public static void LogError(object message)
		{
			Console.Error.WriteLine(message);
		}
	}

	public static class Screen
	{
		public static int sleepTimeout;
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
	}

	public static class LayerMask
	{
		//Unity's built-in layers; a name that the project has not defined is -1
		private static readonly string[] layers = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };

		public static int NameToLayer(string layerName)
		{
			return Array.IndexOf(layers, layerName);
		}
	}

	public static class Time
	{
		private static readonly Stopwatch clock = Stopwatch.StartNew();

		public static float realtimeSinceStartup
		{
			get { return (float)clock.Elapsed.TotalSeconds; }
		}

		public static int frameCount { get; internal set; }

		/// <summary>
		/// In this stub PlayFrame sets this to 1 / targetFrameRate each frame, a fixed step, unlike
		/// Unity, which measures the last frame's time.
		/// </summary>
		public static float deltaTime { get; internal set; }
	}

	public static class Application
	{
		private static string persistentPath;

		public static RuntimePlatform platform { get; set; }

		public static string dataPath { get; set; }

		public static string streamingAssetsPath
		{
			get { return dataPath + "/StreamingAssets"; }
		}

		public static string persistentDataPath
		{
			get { return persistentPath; }
			set { persistentPath = Path.GetFullPath(value); }
		}

		/// <summary>
		/// In this stub the default is 30, unlike Unity, where it is -1.
		/// </summary>
		public static int targetFrameRate { get; set; } = 30;

		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

		public static bool hasQuit { get; private set; }

		/// <summary>
		/// In this stub this only sets hasQuit; Unity closes the player.
		/// </summary>
		public static void Quit()
		{
			hasQuit = true;
		}

		public static void OpenURL(string url)
		{
			Debug.Log("OpenURL " + url);
		}
	}

	public class Object
	{
		public string name { get; set; }

		public static Object Instantiate(Object original)
		{
			// In this stub only a GameObject can be copied (any other Object throws) and each
			// copied component gets default field values, unlike Unity, which clones any Object
			// with its serialized values.
			return ((GameObject)original).Copy(null);
		}

		/// <summary>
		/// In this stub only a GameObject can be destroyed, by a flag that the next frame reads;
		/// Unity also destroys components and assets, and calls OnDestroy.
		/// </summary>
		public static void Destroy(Object obj)
		{
			((GameObject)obj).destroyed = true;
		}

		public static void DontDestroyOnLoad(Object target)
		{
		}
	}

	public class GameObject : Object
	{
		private readonly List<Component> components = new List<Component>();

		//prefab templates stay asleep: their components get no messages
		internal bool awake = true;

		internal bool destroyed;

		public GameObject()
		{
			name = "New Game Object";
			transform = new Transform(this);
		}

		public Transform transform { get; private set; }

		public int layer { get; set; }

		public bool activeSelf { get; private set; } = true;

		internal bool alive
		{
			get { return activeSelf && !destroyed && (transform.parent == null || transform.parent.gameObject.alive); }
		}

		public void SetActive(bool value)
		{
			activeSelf = value;
		}

		public Component AddComponent(Type componentType)
		{
			Component component = (Component)Activator.CreateInstance(componentType);
			component.gameObject = this;
			components.Add(component);
			MonoBehaviour behaviour = component as MonoBehaviour;
			if (awake && behaviour != null)
			{
				behaviour.Wake();
			}
			return component;
		}

		public T GetComponent<T>()
		{
			// The Transform is not in the component list, so GetComponent<Transform>() gives null
			// in this stub, unlike Unity, which returns the object's Transform.
			return components.OfType<T>().FirstOrDefault();
		}

		internal GameObject Copy(Transform parent)
		{
			GameObject copy = new GameObject { name = parent == null ? name + "(Clone)" : name, layer = layer, activeSelf = activeSelf };
			copy.transform.parent = parent;
			foreach (Component component in components)
			{
				copy.AddComponent(component.GetType());
			}
			foreach (Transform child in transform.children)
			{
				child.gameObject.Copy(copy.transform);
			}
			return copy;
		}

		//a prefab's text: "prefab NAME", then a line an object: its path from the root and its components' type names
		internal static GameObject Prefab(string text)
		{
			string[] lines = text.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
			GameObject root = new GameObject { name = lines[0].Substring("prefab ".Length), awake = false };
			foreach (string line in lines.Skip(1))
			{
				string[] words = line.Split(' ');
				Transform at = root.transform;
				foreach (string part in words[0].Split('/'))
				{
					Transform child = at.Find(part);
					if (child == null)
					{
						child = new GameObject { name = part, awake = false }.transform;
						child.parent = at;
					}
					at = child;
				}
				foreach (string typeName in words.Skip(1))
				{
					at.gameObject.AddComponent(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).First(t => t != null));
				}
			}
			return root;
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
	}

	public class Transform : Component
	{
		private Transform parentTransform;

		internal readonly List<Transform> children = new List<Transform>();

		internal Transform(GameObject owner)
		{
			gameObject = owner;
		}

		public Vector3 localPosition { get; set; }

		/// <summary>
		/// In this stub localRotation and localScale start all zero, unlike Unity, where a new
		/// Transform has the identity rotation and scale Vector3.one.
		/// </summary>
		public Quaternion localRotation { get; set; }

		public Vector3 localScale { get; set; }

		public Transform parent
		{
			get { return parentTransform; }
			set
			{
				if (parentTransform != null)
				{
					parentTransform.children.Remove(this);
				}
				parentTransform = value;
				if (value != null)
				{
					value.children.Add(this);
				}
			}
		}

		public int childCount
		{
			get { return children.Count; }
		}

		public Transform GetChild(int index)
		{
			return children[index];
		}

		public Transform Find(string name)
		{
			Transform found = this;
			foreach (string part in name.Split('/'))
			{
				found = found.children.FirstOrDefault(child => child.gameObject.name == part);
				if (found == null)
				{
					return null;
				}
			}
			return found;
		}

		public Transform FindChild(string name)
		{
			return Find(name);
		}
	}

	public class MonoBehaviour : Component
	{
		private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();

		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();

		private bool started;

		internal void Wake()
		{
			behaviours.Add(this);
			Send("Awake");
		}

		//a message that returns IEnumerator runs as a coroutine
		private void Send(string message)
		{
			MethodInfo method = GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			IEnumerator routine = method == null ? null : method.Invoke(this, null) as IEnumerator;
			if (routine != null)
			{
				StartCoroutine(routine);
			}
		}

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			Coroutine coroutine = new Coroutine(this, routine);
			coroutines.Add(coroutine);
			coroutine.MoveOn();
			return coroutine;
		}

		//plays one frame: Start and Update on each live behaviour, then each coroutine moves on; true while any runs
		public static bool PlayFrame()
		{
			Time.frameCount++;
			Time.deltaTime = 1f / Application.targetFrameRate;
			foreach (MonoBehaviour behaviour in behaviours.ToArray().Where(behaviour => behaviour.gameObject.alive))
			{
				if (behaviour.started == false)
				{
					behaviour.started = true;
					behaviour.Send("Start");
				}
				behaviour.Send("Update");
			}
			coroutines.RemoveAll(coroutine => coroutine.owner.gameObject.alive == false);
			foreach (Coroutine coroutine in coroutines.ToArray().Where(coroutine => coroutine.ready))
			{
				coroutine.MoveOn();
			}
			return coroutines.Count > 0;
		}
	}

	public class Coroutine
	{
		internal readonly MonoBehaviour owner;

		private readonly IEnumerator routine;

		private int frame;

		private bool done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			this.routine = routine;
		}

		//null, a number or a WWW (loaded at once) waits one frame; a Coroutine waits until it has ended
		internal bool ready
		{
			get
			{
				Coroutine inner = routine.Current as Coroutine;
				return Time.frameCount > frame && (inner == null || inner.done);
			}
		}

		internal void MoveOn()
		{
			frame = Time.frameCount;
			if (routine.MoveNext() == false)
			{
				done = true;
				MonoBehaviour.coroutines.Remove(this);
			}
		}
	}

	public class TextAsset : Object
	{
		internal TextAsset(byte[] bytes)
		{
			this.bytes = bytes;
		}

		public byte[] bytes { get; private set; }

		public string text
		{
			get { return Encoding.UTF8.GetString(bytes); }
		}
	}

	//a bundle file is its main asset: a prefab when its first line is "prefab NAME", else a TextAsset of its bytes
	public class AssetBundle
	{
		internal AssetBundle(byte[] bytes)
		{
			string text = Encoding.UTF8.GetString(bytes);
			mainAsset = text.StartsWith("prefab ") ? GameObject.Prefab(text) : new TextAsset(bytes);
		}

		public Object mainAsset { get; private set; }

		public void Unload(bool unloadAllLoadedObjects)
		{
		}
	}

	public static class Resources
	{
		public static Object Load(string path)
		{
			// In this stub a missing resource throws FileNotFoundException, unlike Unity, which
			// returns null.
			return GameObject.Prefab(File.ReadAllText(Application.dataPath + "/Resources/" + path + ".prefab"));
		}
	}

	//loads file:// URLs, plain paths and http:// URLs (through the process's proxy setting) when it is made
	public class WWW : IDisposable
	{
		private AssetBundle bundle;

		public WWW(string url)
		{
			try
			{
				if (url.StartsWith("http://"))
				{
					using (HttpClient client = new HttpClient())
					using (HttpResponseMessage response = client.Send(new HttpRequestMessage(HttpMethod.Get, url)))
					{
						if (response.StatusCode != HttpStatusCode.OK)
						{
							error = (int)response.StatusCode + " " + response.ReasonPhrase;
							return;
						}
						bytes = response.Content.ReadAsByteArrayAsync().Result;
					}
				}
				else
				{
					bytes = File.ReadAllBytes(url.StartsWith("file://") ? url.Substring("file://".Length) : url);
				}
			}
			catch (Exception e)
			{
				error = e.Message;
			}
		}

		public string error { get; private set; }

		public byte[] bytes { get; private set; }

		public string text
		{
			get { return Encoding.UTF8.GetString(bytes); }
		}

		public float progress
		{
			get { return 1f; }
		}

		public AssetBundle assetBundle
		{
			get { return bundle ?? (bundle = new AssetBundle(bytes)); }
		}

		public void Dispose()
		{
		}
	}
}
