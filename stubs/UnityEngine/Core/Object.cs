// Stand-in for UnityEngine's Object and ScriptableObject: names, instance ids, the "destroyed
// object equals null" rule, Destroy at the end of the frame (or after a delay), Instantiate (a copy
// of an object with its components and children), FindObjectsOfType and DontDestroyOnLoad.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public enum HideFlags
	{
		None = 0,
		DontSave = 4,
		HideAndDontSave = 13,
	}

	public class Object
	{
		static int s_NextId;
		int m_Id;
		string m_Name = "";
		internal bool m_Destroyed;

		public virtual string name { get { return m_Name; } set { m_Name = value; } }

		public HideFlags hideFlags { get; set; }

		public int GetInstanceID()
		{
			if (m_Id == 0) m_Id = ++s_NextId;
			return m_Id;
		}

		public override string ToString() { return IsNull(this) ? "null" : name + " (" + GetType().FullName + ")"; }

		public override bool Equals(object other)
		{
			if (other != null && !(other is Object)) return false;
			return this == (Object)other;
		}

		public override int GetHashCode() { return GetInstanceID(); }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_Destroyed; }

		public static implicit operator bool(Object exists) { return !IsNull(exists); }

		public static bool operator ==(Object x, Object y)
		{
			bool xn = IsNull(x), yn = IsNull(y);
			if (xn || yn) return xn && yn;
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y) { return !(x == y); }

		// The game object itself, or the one a component is on.
		static GameObject GameObjectOf(Object obj) { return obj as GameObject ?? (obj is Component ? ((Component)obj).gameObject : null); }

		static bool IsAsset(Object obj)
		{
			GameObject go = GameObjectOf(obj);
			if (go == null || !go.m_IsAsset) return false;
			Debug.LogError("Destroying assets is not permitted to avoid data loss.");
			return true;
		}

		public static void Destroy(Object obj, float t = 0f)
		{
			if (IsNull(obj) || IsAsset(obj)) return;
			EngineLoop.s_PendingDestroys.Add(new KeyValuePair<Object, double>(obj, Time.s_Time + t));
		}

		public static void DestroyObject(Object obj, float t = 0f) { Destroy(obj, t); }

		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false)
		{
			if (IsNull(obj) || (!allowDestroyingAssets && IsAsset(obj))) return;
			EngineLoop.DestroyNow(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = GameObjectOf(target);
			// This stub sets the flag on any game object, child or root, whereas Unity keeps only
			// root game objects (or components on them) across loads and logs a warning for
			// others.
			if (go != null) go.m_DontDestroy = true;
		}

		public static Object FindObjectOfType(Type type)
		{
			Object[] all = FindObjectsOfType(type);
			return all.Length > 0 ? all[0] : null;
		}

		/// <summary>The live objects of the type on active game objects, in creation order, as an array of that type.</summary>
		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = new List<Object>();
			// This stub scans only the registered game objects and their components, so a
			// ScriptableObject or other loaded object that is not on a game object is never found,
			// whereas Unity returns those as well.
			foreach (GameObject go in EngineLoop.s_Objects)
			{
				if (go.m_Destroyed || !go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) found.Add(go);
				foreach (Component c in go.m_Components)
					if (type.IsInstanceOfType(c)) found.Add(c);
			}
			Array result = Array.CreateInstance(typeof(Object).IsAssignableFrom(type) ? type : typeof(Object), found.Count);
			for (int i = 0; i < found.Count; i++) result.SetValue(found[i], i);
			return (Object[])result;
		}

		public static Object Instantiate(Object original) { return Clone(original, false, Vector3.zero, Quaternion.identity); }

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Clone(original, true, position, rotation);
		}

		/// <summary>
		/// A game object is copied with its components and children; references that point inside
		/// the copied hierarchy are pointed at the copies. The copy comes alive (Awake, OnEnable)
		/// once it is whole. A component gives the matching component of the copy.
		/// </summary>
		static Object Clone(Object original, bool place, Vector3 position, Quaternion rotation)
		{
			if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = GameObjectOf(original);
			if (source == null)
			{
				// This stub copies an original that is not on a game object with MemberwiseClone,
				// so reference fields such as lists or arrays are shared with the original,
				// whereas Unity copies the serialized data.
				Object copy = (Object)original.MemberwiseClone();
				copy.m_Id = 0;
				copy.name = original.name + "(Clone)";
				return copy;
			}
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject root = CopyTree(source, null, map);
			foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map))
				if (pair.Key is Component && !(pair.Key is Transform))
					CopyFields((Component)pair.Key, (Component)pair.Value, map);
			root.name = source.name + "(Clone)";
			if (place)
			{
				root.transform.position = position;
				root.transform.rotation = rotation;
			}
			foreach (object o in map.Values)
				if (o is GameObject) EngineLoop.Register((GameObject)o);
			EngineLoop.Refresh(root);
			return (Object)map[original];
		}

		static GameObject CopyTree(GameObject src, Transform parent, Dictionary<object, object> map)
		{
			GameObject go = GameObject.Create(src.name, true);
			go.tag = src.tag;
			go.layer = src.layer;
			go.m_ActiveSelf = src.m_ActiveSelf;
			go.hideFlags = src.hideFlags;
			map[src] = go;
			map[src.transform] = go.transform;
			Transform t = go.transform;
			t.m_LocalPosition = src.transform.m_LocalPosition;
			t.m_LocalRotation = src.transform.m_LocalRotation;
			t.m_LocalScale = src.transform.m_LocalScale;
			if (parent != null) t.Attach(parent);
			foreach (Component c in src.m_Components)
			{
				if (c is Transform) continue;
				Component copy = (Component)NewInstance(c.GetType());
				copy.m_GameObject = go;
				go.m_Components.Add(copy);
				map[c] = copy;
			}
			foreach (Transform child in src.transform.m_Children.ToArray())
				CopyTree(child.gameObject, t, map);
			go.m_IsAsset = false;
			return go;
		}

		internal static object NewInstance(Type type)
		{
			try { return Activator.CreateInstance(type, true); }
			catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(type); }
		}

		// Script fields are copied as Unity serializes them (public or [SerializeField], not
		// [NonSerialized] or readonly, of a serializable type); the engine's own components copy
		// all their fields. Arrays, lists, [Serializable] objects and the engine's own helper
		// objects are copied, not shared; other collections are shared.
		static void CopyFields(Component src, Component dst, Dictionary<object, object> map)
		{
			if (src is Behaviour) ((Behaviour)dst).m_Enabled = ((Behaviour)src).m_Enabled;
			for (Type t = src.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
				CopyDeclaredFields(t, src, dst, map, t.Namespace == "UnityEngine", 0);
		}

		static void CopyDeclaredFields(Type t, object src, object dst, Dictionary<object, object> map, bool all, int depth)
		{
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (!all && !Serialized(f)) continue;
				f.SetValue(dst, CopyValue(f.GetValue(src), map, all, depth));
			}
		}

		static bool Serialized(FieldInfo f)
		{
			if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || !(f.IsPublic || f.IsDefined(typeof(SerializeField), true))) return false;
			return SerializedType(f.FieldType);
		}

		static bool SerializedType(Type t)
		{
			if (t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return SerializedType(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return SerializedType(t.GetGenericArguments()[0]);
			return IsSerializableClass(t);
		}

		static bool IsSerializableClass(Type t)
		{
			return t.IsClass && t != typeof(object) && t.IsDefined(typeof(SerializableAttribute), false)
				&& !typeof(Delegate).IsAssignableFrom(t) && !typeof(ICollection).IsAssignableFrom(t);
		}

		static object CopyValue(object v, Dictionary<object, object> map, bool all, int depth)
		{
			if (v == null || v is string || v.GetType().IsValueType) return v;
			if (v is Object)
			{
				object mapped;
				return map.TryGetValue(v, out mapped) ? mapped : v;
			}
			if (depth > 7) return v;
			if (v is Array)
			{
				Array a = (Array)((Array)v).Clone();
				for (int i = 0; i < a.Length; i++) a.SetValue(CopyValue(a.GetValue(i), map, all, depth + 1), i);
				return a;
			}
			Type type = v.GetType();
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)v) list.Add(CopyValue(item, map, all, depth + 1));
				return list;
			}
			if (IsSerializableClass(type) || (all && type.Namespace == "UnityEngine" && !(v is Delegate)))
			{
				object copy;
				if (map.TryGetValue(v, out copy)) return copy;
				copy = NewInstance(type);
				map[v] = copy;
				for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
					CopyDeclaredFields(t, v, copy, map, all, depth + 1);
				return copy;
			}
			return v;
		}
	}

	public class ScriptableObject : Object
	{
	}
}
