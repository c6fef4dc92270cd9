// Stand-in for the Unity engine (UnityEngine.dll), the host that runs the game's scripts and can't
// run here. It holds a plain scene of game objects and components: the members the scripts call,
// and the few that the host program (example/, tests/) needs to play Unity's part: building the
// scene, loading a scene, setting the platform, holding a key down and delivering messages.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		public string name;

		public static void Destroy(Object obj)
		{
			// The scripts destroy only game objects: the object and all below it leave the scene.
			GameObject go = (GameObject)obj;
			go.transform.parent = null;
			foreach (GameObject g in go.Tree())
				GameObject.scene.Remove(g);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			((GameObject)target).kept = true;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
	}

	public class MonoBehaviour : Component
	{
	}

	public class Collider : Component
	{
	}

	public class Transform : Component
	{
		internal readonly List<Transform> children = new List<Transform>();
		Transform parentTransform;

		public Transform parent
		{
			get { return parentTransform; }
			set
			{
				if (parentTransform != null)
					parentTransform.children.Remove(this);
				parentTransform = value;
				if (value != null)
					value.children.Add(this);
			}
		}

		// A direct child of that name, active or not.
		public Transform Find(string name)
		{
			return children.FirstOrDefault(t => t.gameObject.name == name);
		}
	}

	public class GameObject : Object
	{
		// The objects of the scene; a destroyed object is no longer here and is found by nothing.
		internal static readonly List<GameObject> scene = new List<GameObject>();
		readonly List<Component> components = new List<Component>();
		internal bool kept;

		public GameObject(string name)
		{
			this.name = name;
			transform = new Transform { gameObject = this };
			scene.Add(this);
		}

		public Transform transform { get; private set; }
		public bool activeSelf { get; private set; } = true;

		bool activeInHierarchy
		{
			get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		// Kept across scene loads when its top-level parent is.
		internal bool Kept
		{
			get { return transform.parent == null ? kept : transform.parent.gameObject.Kept; }
		}

		public void SetActive(bool value)
		{
			activeSelf = value;
		}

		// Only active objects are found.
		public static GameObject Find(string name)
		{
			return scene.FirstOrDefault(go => go.name == name && go.activeInHierarchy);
		}

		// As in Unity, the component's Awake runs at once.
		public T AddComponent<T>() where T : Component, new()
		{
			T component = new T { gameObject = this };
			components.Add(component);
			Call(component, "Awake", new object[]{});
			return component;
		}

		public T GetComponent<T>()
		{
			return components.OfType<T>().FirstOrDefault();
		}

		// The components of this object and of all below it.
		public T[] GetComponentsInChildren<T>()
		{
			return Tree().SelectMany(go => go.components.OfType<T>()).ToArray();
		}

		internal IEnumerable<GameObject> Tree()
		{
			return new[]{ this }.Concat(transform.children.SelectMany(t => t.gameObject.Tree()));
		}

		public void SendMessage(string methodName)
		{
			Send(methodName, new object[]{});
		}

		public void SendMessage(string methodName, object value)
		{
			Send(methodName, new[]{ value });
		}

		// Every component with a method of that name gets the call, private ones too; an inactive
		// object gets nothing.
		void Send(string methodName, object[] args)
		{
			if (activeInHierarchy)
				foreach (Component component in components.ToArray())
					Call(component, methodName, args);
		}

		static void Call(Component component, string methodName, object[] args)
		{
			MethodInfo method = component.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
				.FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == args.Length);
			if (method == null)
				return;
			try
			{
				method.Invoke(component, args);
			}
			catch (TargetInvocationException e)
			{
				// As Unity does, a script's exception is logged and the frame goes on.
				Debug.Log(e.InnerException);
			}
		}
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}
	}

	public enum RuntimePlatform
	{
		LinuxPlayer,
		Android
	}

	public static class Application
	{
		// The host sets Android when it plays an Android device.
		public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
	}

	public enum KeyCode
	{
		None,
		Escape
	}

	public static class Input
	{
		// The key the host holds down for the frame it runs; None between frames.
		public static KeyCode keyDown = KeyCode.None;

		public static bool GetKeyDown(KeyCode key)
		{
			return key == keyDown;
		}
	}
}

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		// There are no scene files: loading one destroys every object whose top-level parent was not
		// kept by DontDestroyOnLoad.
		public static void LoadScene(string sceneName)
		{
			GameObject.scene.RemoveAll(go => !go.Kept);
		}
	}
}
