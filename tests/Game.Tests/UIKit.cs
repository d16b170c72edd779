using System.Collections.Generic;
using System.Reflection;
using Telmeno;
using UnityEngine;

namespace Game.Tests
{
	/// <summary>What the absent scenes and assets held, built the way the project's prefabs were, and the events a test hears.</summary>
	internal static class UIKit
	{
		/// <summary>The prefab at the resource path: an asset that never comes alive itself.</summary>
		public static GameObject Prefab(string path)
		{
			return (GameObject)Resources.Load(path);
		}

		/// <summary>A child of a prefab (or of a live object), made under it.</summary>
		public static GameObject Child(GameObject parent, string name)
		{
			GameObject go = new GameObject(name);
			go.transform.parent = parent.transform;
			return go;
		}

		/// <summary>An event element as the inspector would hold it.</summary>
		public static EventElement Element(string eventID, params UnityEngine.Object[] targets)
		{
			EventElement e = new EventElement();
			e.eventID = eventID;
			e.eventTarget = targets;
			return e;
		}

		public static EventArray Events(params EventElement[] elements)
		{
			EventArray a = new EventArray();
			a.eventArray = elements;
			return a;
		}

		/// <summary>A button of the scene: a click on it sends the event.</summary>
		public static GameObject Button(string name, string eventID)
		{
			GameObject button = new GameObject(name);
			button.AddComponent<NGUIToEvent>().eventOnNGUI = Events(Element(eventID));
			return button;
		}

		/// <summary>A panel's EventToDestroy: the event removes the panel.</summary>
		public static void DestroyedBy(GameObject panel, string eventID)
		{
			EventToDestroy closer = panel.AddComponent<EventToDestroy>();
			closer.m_eventID = eventID;
			closer.destroySelf = true;
			closer.destroyTargetList = new GameObject[0];
			closer.destroyCompList = new Component[0];
		}

		/// <summary>Every clip slot of the holder filled with a clip named after it, each clip also on the Animation.</summary>
		public static T Clips<T>(T holder, Animation anim = null)
		{
			foreach (FieldInfo f in holder.GetType().GetFields())
			{
				AnimationClip clip = new AnimationClip { name = f.Name };
				if (f.FieldType == typeof(AnimationClip))
					f.SetValue(holder, clip);
				else if (f.FieldType == typeof(AnimationClip[]))
					f.SetValue(holder, new[] { clip });
				else
					continue;
				if (anim != null)
					anim.AddClip(clip, clip.name);
			}
			return holder;
		}

		/// <summary>Records each arrival of the event, broadcast or (given a target) sent to that object.</summary>
		public static Heard Listen(string eventID, GameObject target = null)
		{
			Heard heard = new Heard();
			ParamEventDelegate hear = (e, source, paramBool, paramString, paramEX) =>
			{
				heard.Add(paramBool + ":" + paramString);
				heard.Extras.Add(paramEX);
				return true;
			};
			if (target != null)
				EventManager.AddObjectEventListener(target, eventID, hear);
			else
				EventManager.AddEventListener(null, eventID, hear);
			return heard;
		}

		/// <summary>
		/// One log of several events in the order they arrive, each as "eventID:paramBool:paramString":
		/// broadcasts and, given a target, the events sent to it.
		/// </summary>
		public static List<string> Log(GameObject target, params string[] eventIDs)
		{
			List<string> log = new List<string>();
			foreach (string eventID in eventIDs)
				EventManager.AddEventListener(target, eventID, (e, source, paramBool, paramString, paramEX) =>
				{
					log.Add(e + ":" + paramBool + ":" + paramString);
					return true;
				});
			return log;
		}

		/// <summary>Loads a CSV table the way InitStage does and gives the object it fills.</summary>
		public static object Csv(string name)
		{
			DataStructList.instance.init();
			object table = null;
			CSVHandler.instance.loadFile(name, (n, data) => table = DataParser.instance.CSVParser(data).targetObj);
			return table;
		}

		public static Dictionary<string, object> Json(string name)
		{
			Dictionary<string, object> result = null;
			JsonHandler.instance.loadFile(name, (n, data) => result = (Dictionary<string, object>)data);
			return result;
		}

		/// <summary>The English text table and the dialog list, as InitStage leaves them.</summary>
		public static void LoadTexts()
		{
			ConversationTextManager.AddTextGroup("Global", Json("ConversationTextManager_ENG"));
			DialogList.instance = new DialogList();
			DialogList.instance.m_DialogList = Json("DialogList");
		}
	}

	/// <summary>
	/// The arrivals of one event, each as "paramBool:paramString", with their extra parameters. The
	/// listener lasts until the next test resets the event tables.
	/// </summary>
	internal sealed class Heard : List<string>
	{
		public readonly List<object[]> Extras = new List<object[]>();
	}
}
