// Stand-in for UnityEngine's Component and Behaviour: a component's game object, transform, name
// and tag, its GetComponent/SendMessage shortcuts to the game object, the legacy component
// shortcuts, and Behaviour.enabled (OnEnable/OnDisable when a script is switched).
using System;

namespace UnityEngine
{
	/// <summary>
	/// Passes component queries, name, tag and messages to the game object; switching a script's
	/// enabled on a live object runs OnEnable or OnDisable via EngineLoop, after Awake if not yet
	/// run.
	/// </summary>
	public class Component : Object
	{
		internal GameObject m_GameObject;

		public GameObject gameObject { get { return m_GameObject; } }

		public Transform transform { get { return m_GameObject.transform; } }

		public override string name { get { return m_GameObject.name; } set { m_GameObject.name = value; } }

		public string tag { get { return m_GameObject.tag; } set { m_GameObject.tag = value; } }

		/// <summary>
		/// An undefined tag just gives false here; Unity logs an error.
		/// </summary>
		public bool CompareTag(string tag) { return m_GameObject.tag == tag; }

		public Component GetComponent(Type type) { return m_GameObject.GetComponent(type); }
		public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
		public Component GetComponentInChildren(Type type) { return m_GameObject.GetComponentInChildren(type); }
		public T GetComponentInChildren<T>() { return m_GameObject.GetComponentInChildren<T>(); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return m_GameObject.GetComponentsInChildren(type, includeInactive); }
		public T[] GetComponentsInChildren<T>() { return m_GameObject.GetComponentsInChildren<T>(); }

		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			m_GameObject.SendMessage(methodName, value, options);
		}

		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
		public GUIText guiText { get { return GetComponent<GUIText>(); } }
		public GUITexture guiTexture { get { return GetComponent<GUITexture>(); } }
		public ConstantForce constantForce { get { return GetComponent<ConstantForce>(); } }
	}

	public class Behaviour : Component
	{
		internal bool m_Enabled = true;

		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				if (m_Enabled == value) return;
				m_Enabled = value;
				MonoBehaviour mb = this as MonoBehaviour;
				if (mb != null && !m_Destroyed && m_GameObject != null && m_GameObject.m_Live)
				{
					if (value) EngineLoop.Wake(mb);
					else EngineLoop.Sleep(mb, false);
				}
			}
		}
	}
}
