// Stand-in for UnityEngine's GameObject: name, tag, layer, active state, the component list,
// AddComponent (with [RequireComponent]), GetComponent and its kin, SendMessage by reflection,
// Find and FindWithTag, and the legacy component shortcuts.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public enum SendMessageOptions
	{
		RequireReceiver = 0,
		DontRequireReceiver = 1,
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		internal bool m_ActiveSelf = true;
		internal bool m_IsAsset;      // a template (a loaded prefab or a copy being built): never alive
		internal bool m_Live;         // active in the hierarchy as the lifecycle last saw it
		internal bool m_DontDestroy;
		Transform m_Transform;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			Init(name, false);
			EngineLoop.Register(this);
		}

		public GameObject(string name, params Type[] components) : this(name)
		{
			foreach (Type t in components) AddComponent(t);
		}

		GameObject(string name, bool asset) { Init(name, asset); }

		internal static GameObject Create(string name, bool asset) { return new GameObject(name, asset); }

		void Init(string name, bool asset)
		{
			this.name = name;
			m_IsAsset = asset;
			m_Live = !asset;
			m_Transform = new Transform();
			m_Transform.m_GameObject = this;
			m_Components.Add(m_Transform);
		}

		public Transform transform { get { return m_Transform; } }

		public GameObject gameObject { get { return this; } }

		/// <summary>
		/// Any string is accepted as a tag in this stub, whereas Unity throws a UnityException when
		/// the tag is not defined in the tag manager.
		/// </summary>
		public string tag { get; set; } = "Untagged";

		/// <summary>
		/// Any int is stored as the layer in this stub, whereas Unity accepts only 0 to 31 and logs
		/// an error for other values.
		/// </summary>
		public int layer { get; set; }

		public bool activeSelf { get { return m_ActiveSelf; } }

		public bool activeInHierarchy
		{
			get { return m_ActiveSelf && !m_Destroyed && (m_Transform.m_Parent == null ? !m_IsAsset : m_Transform.m_Parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value)
		{
			m_ActiveSelf = value;
			EngineLoop.Refresh(this);
		}

		public bool CompareTag(string tag) { return this.tag == tag; }

		// ---- components

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(string className)
		{
			Type type = FindType(className);
			if (type == null)
			{
				Debug.LogError("AddComponent asking for invalid type \"" + className + "\"");
				return null;
			}
			return AddComponent(type);
		}

		static Type FindType(string className)
		{
			Assembly asm = typeof(GameObject).Assembly;
			Type type = asm.GetType("UnityEngine." + className) ?? asm.GetType(className);
			if (type == null)
				foreach (Type t in asm.GetTypes())
					if (t.Name == className) return t;
			return type != null && typeof(Component).IsAssignableFrom(type) ? type : null;
		}

		public Component AddComponent(Type componentType)
		{
			if (componentType.IsAbstract || !typeof(Component).IsAssignableFrom(componentType) || componentType == typeof(Transform))
			{
				Debug.LogError("AddComponent asking for invalid type " + componentType);
				return null;
			}
			foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(req.m_Type) == null) AddComponent(req.m_Type);
			Component c = (Component)NewInstance(componentType);
			c.m_GameObject = this;
			m_Components.Add(c);
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null && !m_IsAsset)
			{
				EngineLoop.s_Behaviours.Add(mb);
				EngineLoop.Wake(mb);
			}
			return c;
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_Components)
				if (type.IsInstanceOfType(c)) return c;
			return null;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public T[] GetComponents<T>() { return (T[])Typed(Found(typeof(T), false, false), typeof(T)); }

		public Component GetComponentInChildren(Type type)
		{
			Component[] all = GetComponentsInChildren(type);
			return all.Length > 0 ? all[0] : null;
		}

		public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T)); }

		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			return (Component[])Typed(Found(type, true, includeInactive), type);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			return (T[])Typed(Found(typeof(T), true, includeInactive), typeof(T));
		}

		List<Component> Found(Type type, bool children, bool includeInactive)
		{
			List<Component> found = new List<Component>();
			Collect(type, found, children, includeInactive);
			return found;
		}

		// Depth first, this object first; children are searched only while active unless asked.
		void Collect(Type type, List<Component> found, bool children, bool includeInactive)
		{
			if (children && !includeInactive && !ActiveChain()) return;
			foreach (Component c in m_Components)
				if (type.IsInstanceOfType(c)) found.Add(c);
			if (children)
				foreach (Transform t in m_Transform.m_Children)
					t.gameObject.Collect(type, found, true, includeInactive);
		}

		bool ActiveChain() { return m_ActiveSelf && (m_Transform.m_Parent == null || m_Transform.m_Parent.gameObject.ActiveChain()); }

		// An array of the asked type, as Unity gives, so a cast to T[] holds.
		static Array Typed(List<Component> items, Type type)
		{
			Type element = typeof(Component).IsAssignableFrom(type) || type.IsInterface ? type : typeof(Component);
			Array result = Array.CreateInstance(element, items.Count);
			for (int i = 0; i < items.Count; i++) result.SetValue(items[i], i);
			return result;
		}

		// ---- messages

		// Every script on an active object gets the message, enabled or not.
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			bool received = false;
			if (activeInHierarchy)
				foreach (Component c in m_Components.ToArray())
					if (c is MonoBehaviour && !c.m_Destroyed)
						received |= EngineLoop.Send((MonoBehaviour)c, methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		// ---- finding

		public static GameObject Find(string name)
		{
			bool rooted = name.StartsWith("/");
			string path = name.TrimStart('/');
			int slash = path.IndexOf('/');
			string first = slash < 0 ? path : path.Substring(0, slash);
			foreach (GameObject go in EngineLoop.s_Objects)
			{
				if (go.name != first || !go.activeInHierarchy || (rooted && go.m_Transform.m_Parent != null)) continue;
				Transform t = slash < 0 ? go.m_Transform : go.m_Transform.Find(path.Substring(slash + 1));
				if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
			}
			return null;
		}

		public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }

		public static GameObject FindGameObjectWithTag(string tag)
		{
			GameObject[] all = FindGameObjectsWithTag(tag);
			return all.Length > 0 ? all[0] : null;
		}

		/// <summary>
		/// An undefined tag gives an empty array in this stub, whereas Unity throws a
		/// UnityException for it.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> found = new List<GameObject>();
			foreach (GameObject go in EngineLoop.s_Objects)
				if (go.tag == tag && go.activeInHierarchy) found.Add(go);
			return found.ToArray();
		}

		// ---- legacy shortcuts

		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
		public GUIText guiText { get { return GetComponent<GUIText>(); } }
		public GUITexture guiTexture { get { return GetComponent<GUITexture>(); } }
	}
}
