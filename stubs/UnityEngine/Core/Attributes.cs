// Stand-in for UnityEngine's script attributes, LayerMask and Profiler. RequireComponent is
// honoured by AddComponent; the others only mark. Layers are the engine's built-in ones and the
// project's named ones; Profiler reports the managed heap.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public sealed class ContextMenu : Attribute
	{
		public ContextMenu(string name) { }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		internal Type m_Type;

		public RequireComponent(Type requiredComponent) { m_Type = requiredComponent; }
	}

	public struct LayerMask
	{
		static readonly string[] s_Layers = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
			"Ground", "MovingGround", "UILayer", "GameplayUI", "PhotoFrame" };

		int m_Mask;

		public int value { get { return m_Mask; } }

		public static implicit operator LayerMask(int intVal) { return new LayerMask { m_Mask = intVal }; }

		public static int NameToLayer(string layerName)
		{
			return string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(s_Layers, layerName);
		}
	}

	public sealed class Profiler
	{
		public static uint usedHeapSize { get { return GetMonoUsedSize(); } }

		public static uint GetMonoHeapSize() { return (uint)Math.Min(GC.GetGCMemoryInfo().HeapSizeBytes, uint.MaxValue); }

		public static uint GetMonoUsedSize() { return (uint)Math.Min(GC.GetTotalMemory(false), uint.MaxValue); }
	}
}
