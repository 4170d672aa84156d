// Stand-in for the game engine: cameras, renderers, materials, shaders, meshes and text meshes.
// There is no window: they hold their settings and draw nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		static readonly List<Camera> cameras = new List<Camera>();

		public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
		public float depth;
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public int cullingMask = -1;
		public Rect rect = new Rect(0f, 0f, 1f, 1f);

		internal override void OnEnabled()
		{
			cameras.Add(this);
		}

		internal override void OnDisabled()
		{
			cameras.Remove(this);
		}

		// the enabled camera tagged MainCamera
		public static Camera main
		{
			get
			{
				foreach (Camera c in cameras)
				{
					if (c != null && c.gameObject.tag == "MainCamera")
						return c;
				}
				return null;
			}
		}

		public float aspect
		{
			get { return pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight; }
		}

		public int pixelWidth
		{
			get { return (int)(Screen.width * rect.width); }
		}

		public int pixelHeight
		{
			get { return (int)(Screen.height * rect.height); }
		}

		public Rect pixelRect
		{
			get { return new Rect(Screen.width * rect.x, Screen.height * rect.y, pixelWidth, pixelHeight); }
		}

		public Matrix4x4 projectionMatrix
		{
			get { return Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane); }
		}

		// screen pixels (origin bottom left) and depth along the view to a world point
		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			Vector2 ndc = new Vector2((position.x - pixelRect.x) / pixelWidth * 2f - 1f, (position.y - pixelRect.y) / pixelHeight * 2f - 1f);
			float h = (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2f) * position.z;
			Vector3 local = new Vector3(ndc.x * h * aspect, ndc.y * h, position.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float h = (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2f) * local.z;
			Vector2 ndc = h == 0f ? Vector2.zero : new Vector2(local.x / (h * aspect), local.y / h);
			return new Vector3(pixelRect.x + (ndc.x + 1f) / 2f * pixelWidth, pixelRect.y + (ndc.y + 1f) / 2f * pixelHeight, local.z);
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 near = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			// The ray starts at the camera's position in this stub, while Unity's starts on the
			// near clip plane; both point through the same screen point.
			return new Ray(transform.position, near - transform.position);
		}

	}

	public class Shader : Object
	{
		static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

		// Shaders are known by name; the same name gives the same shader.
		public static Shader Find(string name)
		{
			Shader s;
			// Any name gives a shader in this stub, made on first use, unlike Unity, where Find
			// returns null for a shader it does not know.
			if (!shaders.TryGetValue(name, out s))
			{
				s = new Shader();
				s.name = name;
				shaders[name] = s;
			}
			return s;
		}

	}

	public class Material : Object
	{
		readonly Dictionary<string, object> properties = new Dictionary<string, object>();

		public Material(Shader shader)
		{
			name = shader == null ? "" : shader.name;
		}

		public Material(Material source)
		{
			name = source.name;
			properties = new Dictionary<string, object>(source.properties);
		}

		internal Material()
		{
		}

		internal override Object CloneAsset()
		{
			Material m = new Material(this);
			m.name = name + "(Clone)";
			return m;
		}

		public Color color
		{
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		public Texture mainTexture
		{
			get { return GetTexture("_MainTex"); }
			set { SetTexture("_MainTex", value); }
		}

		T Get<T>(string key, T fallback)
		{
			object v;
			return properties.TryGetValue(key, out v) && v is T ? (T)v : fallback;
		}

		public void SetColor(string propertyName, Color color) { properties[propertyName] = color; }
		public Color GetColor(string propertyName) { return Get(propertyName, Color.white); }
		public void SetFloat(string propertyName, float value) { properties[propertyName] = value; }
		public void SetTexture(string propertyName, Texture texture) { properties[propertyName + "#tex"] = texture; }
		public Texture GetTexture(string propertyName) { return Get<Texture>(propertyName + "#tex", null); }
		public void SetTextureOffset(string propertyName, Vector2 offset) { properties[propertyName + "#offset"] = offset; }
		public void SetTextureScale(string propertyName, Vector2 scale) { properties[propertyName + "#scale"] = scale; }
	}

	public class Renderer : Component
	{
		Material[] sharedMats = new Material[0];
		bool ownMaterials;
		bool isEnabled = true;

		public bool enabled
		{
			get { return isEnabled; }
			set { isEnabled = value; }
		}

		public Material sharedMaterial
		{
			get { return sharedMats.Length > 0 ? sharedMats[0] : null; }
			set
			{
				sharedMats = new Material[] { value };
				ownMaterials = false;
			}
		}

		// Reading material gives this renderer its own copies of its shared materials.
		public Material material
		{
			get
			{
				MakeOwn();
				return sharedMaterial;
			}
			set
			{
				sharedMats = new Material[] { value };
				ownMaterials = true;
			}
		}

		public Material[] materials
		{
			get
			{
				MakeOwn();
				return (Material[])sharedMats.Clone();
			}
			set
			{
				sharedMats = (Material[])value.Clone();
				ownMaterials = true;
			}
		}

		void MakeOwn()
		{
			if (sharedMats.Length == 0)
				sharedMats = new Material[] { new Material(Shader.Find("Diffuse")) };
			if (ownMaterials)
				return;
			for (int i = 0; i < sharedMats.Length; i++)
			{
				if (sharedMats[i] != null)
				{
					Material copy = new Material(sharedMats[i]);
					copy.name = sharedMats[i].name + " (Instance)";
					sharedMats[i] = copy;
				}
			}
			ownMaterials = true;
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class Mesh : Object
	{
	}

	public class MeshFilter : Component
	{
	}

	public class Skybox : Behaviour
	{
		public Material material;
	}

	/// <summary>
	/// TextAnchor has only four of Unity's nine anchors, and FontStyle only two of its four styles,
	/// with the same numbers as Unity.
	/// </summary>
	public enum TextAnchor
	{
		UpperLeft = 0,
		MiddleLeft = 3,
		MiddleCenter = 4,
		MiddleRight = 5
	}

	public enum FontStyle
	{
		Normal = 0,
		Bold = 1
	}

	public class TextMesh : Component
	{
		public string text = "";
		public Color color = Color.white;
	}

	public class Light : Behaviour
	{
	}

}
