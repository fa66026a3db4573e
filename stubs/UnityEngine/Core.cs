// Plain stand-in for the Unity engine (UnityEngine): objects, components, transforms, the behaviours'
// lifecycle, coroutines, and Engine.RunFrame, the host's call that runs one frame. Not Unity: only what the game's scripts call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
	public class Object
	{
		internal bool destroyed;
		public string name = string.Empty;

		public static implicit operator bool(Object o) { return o != null && !o.destroyed; }

		public static void Destroy(Object o)
		{
			if (o) Engine.destroyQueue.Add(o);
		}

		/// <summary>
		/// Does nothing here; Unity keeps the object alive across scene loads, and this stub has no
		/// scenes.
		/// </summary>
		public static void DontDestroyOnLoad(Object o) { }
	}

	public sealed class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		internal bool active = true;

		public GameObject() : this("GameObject") { }

		public GameObject(string name)
		{
			this.name = name;
			AddComponent<Transform>();
		}

		public Transform transform { get { return (Transform)components[0]; } }
		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy { get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

		public void SetActive(bool value)
		{
			if (active == value) return;
			Component[] affected = GetComponentsInChildren<Component>(false);
			active = value;
			if (value) affected = GetComponentsInChildren<Component>(false);
			foreach (Component c in affected)
				Engine.Enable(c, value);
		}

		public Component AddComponent(Type type)
		{
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(r.type) == null) AddComponent(r.type);
			Component c = (Component)Activator.CreateInstance(type, true);
			c.gameObject = this;
			components.Add(c);
			if (c is MonoBehaviour) Engine.behaviours.Add((MonoBehaviour)c);
			if (activeInHierarchy) Engine.Enable(c, true);
			return c;
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component GetComponent(Type type) { return components.Find(c => type.IsInstanceOfType(c)); }

		public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }

		public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
		{
			List<T> found = new List<T>();
			if (includeInactive || activeInHierarchy)
			{
				foreach (Component c in components)
					if (c is T) found.Add((T)c);
				foreach (Transform child in transform.children)
					found.AddRange(child.gameObject.GetComponentsInChildren<T>(includeInactive));
			}
			return found.ToArray();
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			bool received = false;
			foreach (Component c in components.ToArray())
				if (c is MonoBehaviour) received |= Engine.Call(c, methodName);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
	}

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		internal Type type;
		public RequireComponent(Type requiredComponent) { type = requiredComponent; }
	}

	public class Component : Object
	{
		internal bool awoken;
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public T GetComponent<T>() where T : Component { return gameObject.GetComponent<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component { return gameObject.GetComponentsInChildren<T>(includeInactive); }
	}

	public class Transform : Component
	{
		internal List<Transform> children = new List<Transform>();
		Transform parentTransform;

		public Vector3 localPosition = Vector3.zero;
		public Vector3 localScale = Vector3.one;

		public Transform parent
		{
			get { return parentTransform; }
			set
			{
				Vector3 p = position;
				if (parentTransform != null) parentTransform.children.Remove(this);
				parentTransform = value;
				if (value != null) value.children.Add(this);
				position = p;
			}
		}

		public Vector3 lossyScale { get { return parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale); } }

		/// <summary>
		/// Combines only the parents' positions and scales and ignores rotation, unlike Unity's
		/// Transform.
		/// </summary>
		public Vector3 position
		{
			get { return parentTransform == null ? localPosition : parentTransform.position + Vector3.Scale(parentTransform.lossyScale, localPosition); }
			set
			{
				if (parentTransform == null) { localPosition = value; return; }
				Vector3 s = parentTransform.lossyScale, d = value - parentTransform.position;
				localPosition = new Vector3(d.x / s.x, d.y / s.y, d.z / s.z);
			}
		}
	}

	public class Behaviour : Component
	{
		public bool enabled = true;

		public bool isActiveAndEnabled { get { return enabled && gameObject.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool started;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			Coroutine c = new Coroutine(routine, this);
			c.Step();
			if (!c.done) Engine.coroutines.Add(c);
			return c;
		}
	}

	public class YieldInstruction
	{
		internal virtual bool keepWaiting { get { return false; } }
	}

	public sealed class Coroutine : YieldInstruction
	{
		IEnumerator routine;
		MonoBehaviour owner;
		internal bool done;

		internal Coroutine(IEnumerator routine, MonoBehaviour owner)
		{
			this.routine = routine;
			this.owner = owner;
		}

		internal override bool keepWaiting { get { return !done; } }

		internal void Step()
		{
			if (!owner || !owner.gameObject.activeInHierarchy) done = true;
			if (done) return;
			YieldInstruction wait = routine.Current as YieldInstruction;
			if (wait != null && wait.keepWaiting) return;
			done = !routine.MoveNext();
		}
	}

	public static class Engine
	{
		internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static List<Coroutine> coroutines = new List<Coroutine>();
		internal static List<Object> destroyQueue = new List<Object>();

		public static int coroutineCount { get { return coroutines.Count; } }

		/// <summary>
		/// Only Start and Update are called each frame; LateUpdate and FixedUpdate, which Unity
		/// also calls, are never invoked.
		/// </summary>
		public static void RunFrame()
		{
			foreach (MonoBehaviour b in behaviours.ToArray())
			{
				if (!b || !b.isActiveAndEnabled) continue;
				if (!b.started)
				{
					b.started = true;
					Call(b, "Start");
				}
				if (b && b.isActiveAndEnabled) Call(b, "Update");
			}
			foreach (Coroutine c in coroutines.ToArray())
				c.Step();
			coroutines.RemoveAll(c => c.done);
			Input.EndFrame();
			while (destroyQueue.Count > 0)
			{
				Object o = destroyQueue[0];
				destroyQueue.RemoveAt(0);
				DestroyNow(o);
			}
		}

		static void DestroyNow(Object o)
		{
			if (o.destroyed) return;
			GameObject g = o as GameObject;
			if (g != null)
			{
				foreach (Transform child in g.transform.children.ToArray())
					DestroyNow(child.gameObject);
				foreach (Component c in g.components.ToArray())
					DestroyNow(c);
				g.transform.parent = null;
			}
			else
			{
				Behaviour b = o as Behaviour;
				if (b != null && b.isActiveAndEnabled) Call(b, "OnDisable");
				if (o is MonoBehaviour && ((MonoBehaviour)o).awoken) Call(o, "OnDestroy");
				if (o is MonoBehaviour) behaviours.Remove((MonoBehaviour)o);
			}
			o.destroyed = true;
		}

		internal static void Enable(Component c, bool value)
		{
			if (value && !c.awoken)
			{
				c.awoken = true;
				Call(c, "Awake");
			}
			Behaviour b = c as Behaviour;
			if (b != null && b.enabled && !b.destroyed) Call(b, value ? "OnEnable" : "OnDisable");
		}

		/// <summary>
		/// An exception in a called method is rethrown and leaves RunFrame, whereas Unity logs it
		/// and goes on with the other scripts.
		/// </summary>
		internal static bool Call(object target, string method)
		{
			for (Type t = target.GetType(); t != null; t = t.BaseType)
			{
				MethodInfo m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (m == null) continue;
				try
				{
					// A Start that returns IEnumerator only creates its enumerator here and
					// discards it, so its body never runs; Unity runs such a Start as a coroutine.
					m.Invoke(target, null);
				}
				catch (TargetInvocationException e)
				{
					ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				}
				return true;
			}
			return false;
		}
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogError(object message) { Console.Error.WriteLine(message); }
	}
}
