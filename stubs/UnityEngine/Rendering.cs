// Stand-in for the Unity engine (UnityEngine.dll): cameras, renderers, meshes, materials, shaders, textures, particles and
// animations. Nothing is drawn: these hold what is set on them. Texture2D keeps real pixels; PNG/JPG go through StbImage.
using System.Collections.Generic;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;
using WriteComponents = StbImageWriteSharp.ColorComponents;
using ReadComponents = StbImageSharp.ColorComponents;

namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, Depth = 3, Nothing = 4 }
	public enum TextureFormat { RGBA32 = 4, ARGB32 = 5 }
	public enum FilterMode { Point, Bilinear, Trilinear }

	public class Camera : Behaviour {
		public float orthographicSize = 5f;
		public RenderTexture targetTexture;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;

		public void Render() { }
	}

	public class Renderer : Component {
		Material _material;
		bool instanced;

		public bool enabled = true;
		public int sortingOrder;

		public Material sharedMaterial {
			get { return _material; }
			set { _material = value; instanced = false; }
		}

		// Like Unity: first use gives this renderer its own copy of the shared material.
		public Material material {
			get {
				if (!instanced) {
					_material = _material == null ? new Material((Shader)null) : new Material(_material);
					instanced = true;
				}
				return _material;
			}
			set { _material = value; instanced = true; }
		}
	}

	public class MeshRenderer : Renderer { }
	public class ParticleSystemRenderer : Renderer { }
	public class ParticleSystem : Component { }

	public class MeshFilter : Component {
		Mesh _mesh;
		bool instanced;

		public Mesh sharedMesh {
			get { return _mesh; }
			set { _mesh = value; instanced = false; }
		}

		public Mesh mesh {
			get {
				if (!instanced) {
					_mesh = _mesh == null ? new Mesh() : (Mesh)Instantiate(_mesh);
					instanced = true;
				}
				return _mesh;
			}
			set { _mesh = value; instanced = true; }
		}
	}

	public class Mesh : Object {
		public Vector3[] vertices = new Vector3[0];
		public Vector2[] uv = new Vector2[0];
		public Color[] colors = new Color[0];
		public int[] triangles = new int[0];

		public void Clear() {
			vertices = new Vector3[0];
			uv = new Vector2[0];
			colors = new Color[0];
			triangles = new int[0];
		}
	}

	public class Shader : Object {
		static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

		public static Shader Find(string name) {
			Shader s;
			if (!shaders.TryGetValue(name, out s)) {
				s = new Shader();
				s.name = name;
				shaders[name] = s;
			}
			return s;
		}
	}

	public class Material : Object {
		readonly Dictionary<string, object> properties = new Dictionary<string, object>();

		public Shader shader;
		public Vector2 mainTextureScale = Vector2.one;
		public Vector2 mainTextureOffset;

		public Material(Shader shader) {
			this.shader = shader;
			name = shader == null ? "Material" : shader.name;
		}

		public Material(Material source) {
			shader = source.shader;
			name = source.name;
			mainTextureScale = source.mainTextureScale;
			mainTextureOffset = source.mainTextureOffset;
			properties = new Dictionary<string, object>(source.properties);
		}

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

		public bool HasProperty(string name) { return properties.ContainsKey(name); }

		public void SetFloat(string name, float value) { properties[name] = value; }
		public void SetVector(string name, Vector4 value) { properties[name] = value; }
		public void SetColor(string name, Color value) { properties[name] = value; }
		public void SetTexture(string name, Texture value) { properties[name] = value; }
		public Color GetColor(string name) { return Get(name, Color.white); }
		public Texture GetTexture(string name) { return Get<Texture>(name, null); }
		public float GetFloat(string name) { return Get(name, 0f); }
		public Vector4 GetVector(string name) { return Get(name, default(Vector4)); }

		T Get<T>(string name, T defaultValue) {
			object v;
			return properties.TryGetValue(name, out v) && v is T ? (T)v : defaultValue;
		}
	}

	public class Texture : Object {
		public virtual int width { get; set; }
		public virtual int height { get; set; }
		public FilterMode filterMode = FilterMode.Bilinear;
	}

	public class RenderTexture : Texture {
		public static RenderTexture active;

		public int depth, antiAliasing = 1, anisoLevel;
		public bool generateMips;

		public RenderTexture(int width, int height, int depth) {
			this.width = width;
			this.height = height;
			this.depth = depth;
		}
	}

	// Pixels are stored bottom row first, as in Unity.
	public class Texture2D : Texture {
		Color[] pixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

		public Texture2D(int width, int height, TextureFormat format, bool mipmap) {
			this.width = width;
			this.height = height;
			pixels = new Color[width * height];
		}

		public Color GetPixel(int x, int y) {
			return pixels[System.Math.Clamp(y, 0, height - 1) * width + System.Math.Clamp(x, 0, width - 1)];
		}

		public void SetPixel(int x, int y, Color c) {
			if (x >= 0 && y >= 0 && x < width && y < height)
				pixels[y * width + x] = c;
		}

		public void Apply() { }

		// Nothing is rendered, so the active render target reads back as opaque black.
		public void ReadPixels(Rect source, int destX, int destY) {
			for (int y = 0; y < (int)source.height; y++)
				for (int x = 0; x < (int)source.width; x++)
					SetPixel(destX + x, destY + y, Color.black);
		}

		public bool LoadImage(byte[] data) {
			ImageResult img;
			try {
				img = ImageResult.FromMemory(data, ReadComponents.RedGreenBlueAlpha);
			} catch (System.Exception) {
				return false;
			}
			width = img.Width;
			height = img.Height;
			pixels = new Color[width * height];
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++) {
					int i = ((height - 1 - y) * width + x) * 4;
					pixels[y * width + x] = new Color(img.Data[i] / 255f, img.Data[i + 1] / 255f, img.Data[i + 2] / 255f, img.Data[i + 3] / 255f);
				}
			return true;
		}

		public byte[] EncodeToJPG(int quality) {
			byte[] data = new byte[width * height * 4];
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++) {
					Color c = pixels[(height - 1 - y) * width + x];
					int i = (y * width + x) * 4;
					data[i] = (byte)(Mathf.Clamp01(c.r) * 255f + 0.5f);
					data[i + 1] = (byte)(Mathf.Clamp01(c.g) * 255f + 0.5f);
					data[i + 2] = (byte)(Mathf.Clamp01(c.b) * 255f + 0.5f);
					data[i + 3] = (byte)(Mathf.Clamp01(c.a) * 255f + 0.5f);
				}
			MemoryStream output = new MemoryStream();
			new ImageWriter().WriteJpg(data, width, height, WriteComponents.RedGreenBlueAlpha, output, quality);
			return output.ToArray();
		}
	}

	public class AnimationClip : Object { }

	// Keeps its clips; Play answers whether the named clip is there (nothing moves).
	public class Animation : Behaviour {
		readonly Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>();

		public void AddClip(AnimationClip clip, string newName) { clips[newName] = clip; }
		public bool Play(string name) { return clips.ContainsKey(name); }
	}
}
