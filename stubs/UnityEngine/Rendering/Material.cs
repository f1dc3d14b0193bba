// Stand-in for UnityEngine's Shader, Material and MaterialPropertyBlock (the engine is not here): a material keeps the values its
// properties are set to (floats, colors, vectors, textures, texture scales and offsets) and gives them back; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public class Shader : Object {
		static Dictionary<string, Shader> byName = new Dictionary<string, Shader>();
		static List<string> propertyNames = new List<string>();

		// The same shader for the same name; shaders are only names here.
		public static Shader Find(string name) {
			Shader shader;
			// An unknown name gives a new shader here, unlike Unity, where Shader.Find returns
			// null for a shader it cannot find.
			if (!byName.TryGetValue(name, out shader)) {
				shader = new Shader();
				shader.name = name;
				byName[name] = shader;
			}
			return shader;
		}

		// A number that stands for a property name, the same for the same name.
		public static int PropertyToID(string name) {
			int id = propertyNames.IndexOf(name);
			if (id < 0) {
				id = propertyNames.Count;
				propertyNames.Add(name);
			}
			return id;
		}

		internal static string PropertyName(int id) {
			return id >= 0 && id < propertyNames.Count ? propertyNames[id] : "";
		}
	}

	// One property value of a material or property block (a value type, so that copying a list of them copies the values).
	[Serializable]
	struct MaterialProperty {
		public string name;
		public float floatValue;
		public Vector4 vectorValue;
		public Texture texture;
	}

	// The values of a material's or a property block's properties by name; vectors and colors share one kind, as in a shader.
	static class MaterialProperties {
		public static int Find(List<MaterialProperty> list, string name) {
			for (int i = 0; i < list.Count; i++) {
				if (list[i].name == name) return i;
			}
			return -1;
		}

		public static MaterialProperty Get(List<MaterialProperty> list, string name) {
			int i = Find(list, name);
			return i >= 0 ? list[i] : new MaterialProperty { name = name };
		}

		public static void Set(List<MaterialProperty> list, MaterialProperty p) {
			int i = Find(list, p.name);
			if (i >= 0) {
				list[i] = p;
			} else {
				list.Add(p);
			}
		}

		public static void SetFloat(List<MaterialProperty> list, string name, float value) {
			MaterialProperty p = Get(list, name);
			p.floatValue = value;
			Set(list, p);
		}

		public static void SetVector(List<MaterialProperty> list, string name, Vector4 value) {
			MaterialProperty p = Get(list, name);
			p.vectorValue = value;
			Set(list, p);
		}

		public static void SetTexture(List<MaterialProperty> list, string name, Texture value) {
			MaterialProperty p = Get(list, name);
			p.texture = value;
			Set(list, p);
		}

		public static Vector4 FromColor(Color c) {
			return new Vector4(c.r, c.g, c.b, c.a);
		}
	}

	public class Material : Object {
		Shader shaderValue;
		List<MaterialProperty> properties = new List<MaterialProperty>();

		public Material(Shader shader) {
			shaderValue = shader;
			name = shader != null ? shader.name : "";
		}

		// A copy of another material: its shader and property values.
		public Material(Material source) {
			if (source == null) throw new ArgumentNullException("source");
			shaderValue = source.shaderValue;
			properties = new List<MaterialProperty>(source.properties);
			name = source.name;
		}

		// The "_MainTex" texture.
		public Texture mainTexture {
			get { return GetTexture("_MainTex"); }
			set { SetTexture("_MainTex", value); }
		}

		public void SetFloat(string name, float value) {
			MaterialProperties.SetFloat(properties, name, value);
		}

		public void SetColor(string name, Color value) {
			MaterialProperties.SetVector(properties, name, MaterialProperties.FromColor(value));
		}

		public void SetVector(string name, Vector4 value) {
			MaterialProperties.SetVector(properties, name, value);
		}

		Vector4 GetVector(string name) {
			return MaterialProperties.Get(properties, name).vectorValue;
		}

		public void SetTexture(string name, Texture value) {
			MaterialProperties.SetTexture(properties, name, value);
		}

		/// <summary>
		/// Private here, as GetVector is, unlike Unity, where Material.GetTexture and GetVector are
		/// public.
		/// </summary>
		Texture GetTexture(string name) {
			return MaterialProperties.Get(properties, name).texture;
		}

		// Kept as the vector "<name>_ST" (scale in x, y; offset in z, w), as shaders receive them.
		public void SetTextureScale(string name, Vector2 value) {
			Vector4 st = TextureST(name);
			SetVector(name + "_ST", new Vector4(value.x, value.y, st.z, st.w));
		}

		public void SetTextureOffset(string name, Vector2 value) {
			Vector4 st = TextureST(name);
			SetVector(name + "_ST", new Vector4(st.x, st.y, value.x, value.y));
		}

		Vector4 TextureST(string name) {
			return MaterialProperties.Find(properties, name + "_ST") >= 0 ? GetVector(name + "_ST") : new Vector4(1, 1, 0, 0);
		}
	}

	// Values that a renderer uses over its material's, for that renderer only.
	public class MaterialPropertyBlock {
		internal List<MaterialProperty> properties = new List<MaterialProperty>();

		public void SetFloat(string name, float value) {
			MaterialProperties.SetFloat(properties, name, value);
		}

		public void SetFloat(int nameID, float value) {
			SetFloat(Shader.PropertyName(nameID), value);
		}

		public void AddFloat(string name, float value) {
			SetFloat(name, value);
		}

		public void SetColor(string name, Color value) {
			MaterialProperties.SetVector(properties, name, MaterialProperties.FromColor(value));
		}

		public void AddVector(string name, Vector4 value) {
			MaterialProperties.SetVector(properties, name, value);
		}

		public void SetTexture(string name, Texture value) {
			MaterialProperties.SetTexture(properties, name, value);
		}

		public void AddTexture(string name, Texture value) {
			SetTexture(name, value);
		}
	}
}
