// Stand-in for the Unity engine (UnityEngine): plain replacement so the game's code can run; not Unity's code.
// Textures keep real pixels (row 0 is the bottom, as in Unity); nothing is drawn.
using System;
using System.Collections.Generic;
using StbImageSharp;

namespace UnityEngine
{
	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
	public enum TextAnchor { UpperLeft = 0, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public class Texture : Object
	{
		[SerializeField] protected int m_Width, m_Height;
	}

	public class Texture2D : Texture
	{
		[SerializeField] Color[] m_Pixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		/// <summary>
		/// The format and mip flag are ignored: every texture keeps one Color per pixel and no mip
		/// levels, whatever format Unity would store.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			Resize(width, height);
		}

		public bool Resize(int width, int height)
		{
			m_Width = width; m_Height = height;
			m_Pixels = new Color[Math.Max(0, width * height)];
			return true;
		}

		// Decodes PNG/JPEG bytes; the texture takes the image's size.
		public bool LoadImage(byte[] data)
		{
			ImageResult img;
			try { img = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha); }
			catch (Exception) { return false; }
			Resize(img.Width, img.Height);
			for (int y = 0; y < img.Height; y++)
				for (int x = 0; x < img.Width; x++)
				{
					int i = ((img.Height - 1 - y) * img.Width + x) * 4; // image rows run top-down
					m_Pixels[y * img.Width + x] = new Color(img.Data[i] / 255f, img.Data[i + 1] / 255f, img.Data[i + 2] / 255f, img.Data[i + 3] / 255f);
				}
			return true;
		}

		/// <summary>
		/// Out-of-range coordinates always clamp to the edge here; Unity clamps or repeats them
		/// according to the texture's wrap mode, which defaults to repeat.
		/// </summary>
		int Index(int x, int y) => Mathf.Clamp(y, 0, m_Height - 1) * m_Width + Mathf.Clamp(x, 0, m_Width - 1);

		public Color GetPixel(int x, int y) => m_Pixels.Length == 0 ? Color.clear : m_Pixels[Index(x, y)];
		public void SetPixel(int x, int y, Color color) { if (m_Pixels.Length > 0) m_Pixels[Index(x, y)] = color; }

		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
		{
			if (x < 0 || y < 0 || blockWidth < 0 || blockHeight < 0 || x + blockWidth > m_Width || y + blockHeight > m_Height)
				throw new ArgumentException("Texture rectangle is out of bounds");
			var r = new Color[blockWidth * blockHeight];
			for (int j = 0; j < blockHeight; j++)
				Array.Copy(m_Pixels, (y + j) * m_Width + x, r, j * blockWidth, blockWidth);
			return r;
		}

		// Pixels are the texture's data already; nothing to upload.
		public void Apply() { }
	}

	public class Sprite : Object
	{
		Texture2D m_Texture;
		Rect m_Rect;

		/// <summary>
		/// Only the texture and rect are kept: Create drops the pivot and pixelsPerUnit that
		/// Unity's Sprite keeps.
		/// </summary>
		public Texture2D texture => m_Texture;
		public Rect rect => m_Rect;

		// rect in texture pixels; pivot normalized (0..1) as in Unity's Sprite.Create.
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100)
			=> new Sprite { m_Texture = texture, m_Rect = rect };

		// Host-side: a named sprite over a blank white texture (the art is not part of this build).
		public static Sprite Create(string name, int width = 4, int height = 4)
		{
			var tex = new Texture2D(width, height, TextureFormat.RGBA32, false) { name = name };
			for (int y = 0; y < height; y++) for (int x = 0; x < width; x++) tex.SetPixel(x, y, Color.white);
			var s = Create(tex, new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f));
			s.name = name;
			return s;
		}
	}

	public class Material : Object
	{
		[SerializeField] int m_RenderQueue = 2000;
		public Color color = Color.white;
		public Texture mainTexture;

		public Material(string name) { this.name = name; }
		public Material(Material source) { name = source.name; m_RenderQueue = source.m_RenderQueue; color = source.color; mainTexture = source.mainTexture; }
		public int renderQueue { get => m_RenderQueue; set => m_RenderQueue = value; }
	}

	public class MaterialPropertyBlock
	{
		readonly Dictionary<string, object> values = new Dictionary<string, object>();
		public void Clear() => values.Clear();
		public void SetColor(string name, Color value) => values[name] = value;
		public void SetFloat(string name, float value) => values[name] = value;
		public void SetTexture(string name, Texture value) => values[name] = value;
		public Color GetColor(string name) => values.TryGetValue(name, out var v) && v is Color c ? c : new Color(0, 0, 0, 0);
		public float GetFloat(string name) => values.TryGetValue(name, out var v) && v is float f ? f : 0;
		public Texture GetTexture(string name) => values.TryGetValue(name, out var v) ? v as Texture : null;
		internal void CopyFrom(MaterialPropertyBlock o) { values.Clear(); foreach (var kv in o.values) values[kv.Key] = kv.Value; }
	}

	public class Renderer : Component
	{
		[SerializeField] bool m_Enabled = true;
		[SerializeField] Material m_SharedMaterial;
		[SerializeField] string m_SortingLayerName = "Default";
		Material m_Instance;
		MaterialPropertyBlock m_Block;
		MaterialPropertyBlock Block => m_Block ??= new MaterialPropertyBlock();

		public bool enabled { get => m_Enabled; set => m_Enabled = value; }
		// First access gives this renderer its own copy, as in Unity.
		public Material material
		{
			get
			{
				// The copy keeps the source material's name, where Unity appends " (Instance)" to
				// it.
				if (m_Instance == null) { m_Instance = m_SharedMaterial == null ? new Material("Default-Material") : new Material(m_SharedMaterial); m_SharedMaterial = m_Instance; }
				return m_Instance;
			}
			set { m_SharedMaterial = m_Instance = value; }
		}
		public string sortingLayerName { get => m_SortingLayerName; set => m_SortingLayerName = value; }
		public void GetPropertyBlock(MaterialPropertyBlock properties) => properties.CopyFrom(Block);
		public void SetPropertyBlock(MaterialPropertyBlock properties) { if (properties == null) Block.Clear(); else Block.CopyFrom(properties); }
	}

	public class SpriteRenderer : Renderer
	{
		[SerializeField] Sprite m_Sprite;
		[SerializeField] Color m_Color = Color.white;
		public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
		public Color color { get => m_Color; set => m_Color = value; }
	}

	public class MeshRenderer : Renderer { }

	public class Light : Behaviour
	{
		[SerializeField] float m_Intensity = 1;
		public float intensity { get => m_Intensity; set => m_Intensity = value; }
	}

	public class Font : Object
	{
		[SerializeField] int m_LineHeight = 18;
		public Font(string name) { this.name = name; }
		// Host-side setter: the font's line height in pixels at its own size.
		public int lineHeight { get => m_LineHeight; set => m_LineHeight = value; }
	}
}
