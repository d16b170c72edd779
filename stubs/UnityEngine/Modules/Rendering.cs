// Stand-in for UnityEngine's rendering types: Renderer (and its mesh kinds), MeshFilter, Mesh,
// Material, Shader, Skybox, Projector, QualitySettings. They keep their state and draw nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		bool m_Enabled = true;
		Material m_Material;
		bool m_Instanced;

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

		public Material sharedMaterial
		{
			get { return m_Material; }
			set { m_Material = value; m_Instanced = false; }
		}

		public Material[] sharedMaterials
		{
			// Unity gives every material slot of the renderer, but this stub keeps a single
			// material, so the array has at most one element.
			get { return m_Material != null ? new Material[] { m_Material } : new Material[0]; }
		}

		/// <summary>As in Unity, the first read gives the renderer its own copy of the shared material.</summary>
		public Material material
		{
			get
			{
				if (!m_Instanced)
				{
					Material shared = m_Material;
					m_Material = shared != null ? new Material(shared) : new Material((Shader)null);
					if (shared != null) m_Material.name = shared.name + " (Instance)";
					m_Instanced = true;
				}
				return m_Material;
			}
			set { sharedMaterial = value; m_Instanced = true; }
		}
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh { get; set; }
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }
	}

	public class Mesh : Object { }

	public class Shader : Object
	{
		public static int globalMaximumLOD = int.MaxValue;

		/// <summary>No shader is compiled here, so any name gives a shader of that name.</summary>
		public static Shader Find(string name)
		{
			// Unity's Find gives null for a shader it does not have; in this stub no name gives
			// null.
			Shader shader = new Shader();
			shader.name = name;
			return shader;
		}
	}

	/// <summary>A material keeps its named properties; a new one starts with a white _Color.</summary>
	public class Material : Object
	{
		Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
		Dictionary<string, float> m_Floats = new Dictionary<string, float>();
		Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
		Dictionary<string, Vector2> m_Offsets = new Dictionary<string, Vector2>();
		Dictionary<string, Matrix4x4> m_Matrices = new Dictionary<string, Matrix4x4>();

		public Material(Shader shader)
		{
			this.shader = shader;
			m_Colors["_Color"] = Color.white;
		}

		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			CopyPropertiesFromMaterial(source);
		}

		public Shader shader { get; set; }

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

		public Vector2 mainTextureOffset
		{
			get { Vector2 v; return m_Offsets.TryGetValue("_MainTex", out v) ? v : Vector2.zero; }
			set { m_Offsets["_MainTex"] = value; }
		}

		public bool HasProperty(string propertyName)
		{
			return m_Colors.ContainsKey(propertyName) || m_Floats.ContainsKey(propertyName) ||
				m_Textures.ContainsKey(propertyName) || m_Matrices.ContainsKey(propertyName);
		}

		public Color GetColor(string propertyName) { Color c; return m_Colors.TryGetValue(propertyName, out c) ? c : new Color(0f, 0f, 0f, 0f); }
		public void SetColor(string propertyName, Color color) { m_Colors[propertyName] = color; }
		public void SetFloat(string propertyName, float value) { m_Floats[propertyName] = value; }
		public void SetTexture(string propertyName, Texture texture) { m_Textures[propertyName] = texture; }
		public void SetMatrix(string propertyName, Matrix4x4 matrix) { m_Matrices[propertyName] = matrix; }

		public void CopyPropertiesFromMaterial(Material mat)
		{
			m_Colors = new Dictionary<string, Color>(mat.m_Colors);
			m_Floats = new Dictionary<string, float>(mat.m_Floats);
			m_Textures = new Dictionary<string, Texture>(mat.m_Textures);
			m_Offsets = new Dictionary<string, Vector2>(mat.m_Offsets);
			m_Matrices = new Dictionary<string, Matrix4x4>(mat.m_Matrices);
		}
	}

	public class Skybox : Behaviour
	{
		public Material material { get; set; }
	}

	public class Projector : Behaviour { }

	public static class QualitySettings
	{
		public static int pixelLightCount = 4;
	}
}
