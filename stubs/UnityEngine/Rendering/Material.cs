// Stand-in for the engine's Material: a shader plus property values, keywords and tags, held and copied with the material, so that value reads return what was written.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public class Material : Object
	{
		private static readonly int colorId = Shader.PropertyToID("_Color");
		private static readonly int mainTexId = Shader.PropertyToID("_MainTex");

		private Dictionary<int, float> floats = new Dictionary<int, float>();
		private Dictionary<int, Color> colors = new Dictionary<int, Color>();
		private Dictionary<int, Texture> textures = new Dictionary<int, Texture>();
		private Dictionary<int, Vector2> textureScales = new Dictionary<int, Vector2>();
		private Dictionary<int, Vector2> textureOffsets = new Dictionary<int, Vector2>();
		private HashSet<string> keywords = new HashSet<string>();
		private Dictionary<string, string> tags = new Dictionary<string, string>();
		private int customRenderQueue = -1;

		/// <summary>The renderer whose own instance this is (made by Renderer.material), or null for a shared material.</summary>
		[NonSerialized] internal Renderer instanceOwner;

		// A blank material: no shader and no values (the placeholder for missing art).
		internal Material()
		{
		}

		/// <summary>A copy of the source's shader, name, values, keywords, tags and render queue.</summary>
		public Material(Material source)
		{
			if (source == null)
			{
				throw new ArgumentNullException("source");
			}
			shader = source.shader;
			name = source.name;
			floats = new Dictionary<int, float>(source.floats);
			colors = new Dictionary<int, Color>(source.colors);
			textures = new Dictionary<int, Texture>(source.textures);
			textureScales = new Dictionary<int, Vector2>(source.textureScales);
			textureOffsets = new Dictionary<int, Vector2>(source.textureOffsets);
			keywords = new HashSet<string>(source.keywords);
			tags = new Dictionary<string, string>(source.tags);
			customRenderQueue = source.customRenderQueue;
		}

		public Shader shader { get; set; }

		public Color color
		{
			get { return GetColor(colorId); }
			set { SetColor(colorId, value); }
		}

		public Texture mainTexture
		{
			get
			{
				Texture texture;
				textures.TryGetValue(mainTexId, out texture);
				return texture;
			}
			set { textures[mainTexId] = value; }
		}

		public Vector2 mainTextureScale
		{
			get
			{
				Vector2 scale;
				return textureScales.TryGetValue(mainTexId, out scale) ? scale : new Vector2(1f, 1f);
			}
			set { textureScales[mainTexId] = value; }
		}

		/// <summary>The queue set on this material, else the shader's default (geometry).</summary>
		public int renderQueue
		{
			get { return customRenderQueue >= 0 ? customRenderQueue : (int)RenderQueue.Geometry; }
			set { customRenderQueue = value; }
		}

		public void SetFloat(string name, float value)
		{
			SetFloat(Shader.PropertyToID(name), value);
		}

		public void SetFloat(int nameID, float value)
		{
			floats[nameID] = value;
		}

		// Integers are kept as floats, as the engine does.
		public void SetInt(string name, int value)
		{
			SetFloat(Shader.PropertyToID(name), value);
		}

		public void SetColor(string name, Color value)
		{
			SetColor(Shader.PropertyToID(name), value);
		}

		public void SetColor(int nameID, Color value)
		{
			colors[nameID] = value;
		}

		public Color GetColor(int nameID)
		{
			Color value;
			colors.TryGetValue(nameID, out value);
			return value;
		}

		public void SetTextureOffset(string name, Vector2 value)
		{
			textureOffsets[Shader.PropertyToID(name)] = value;
		}

		public void EnableKeyword(string keyword)
		{
			keywords.Add(keyword);
		}

		public void DisableKeyword(string keyword)
		{
			keywords.Remove(keyword);
		}

		public void SetOverrideTag(string tag, string val)
		{
			tags[tag] = val;
		}
	}
}
