// Stand-in for UnityEngine.UI.Graphic and MaskableGraphic (the engine is not here): the base of the UI's visible parts. It keeps its
// color and material; nothing is drawn. A Graphic lives on a RectTransform (AddComponent puts one there).
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour {
		static Material defaultGraphicMaterialValue;

		[SerializeField] Material materialValue;
		[SerializeField] Color colorValue = Color.white;
		[SerializeField] bool raycastTargetValue = true;

		/// <summary>The material of the graphics that set none.</summary>
		public static Material defaultGraphicMaterial {
			get {
				if (defaultGraphicMaterialValue == null) {
					defaultGraphicMaterialValue = new Material(Shader.Find("UI/Default"));
					defaultGraphicMaterialValue.name = "Default UI Material";
				}
				return defaultGraphicMaterialValue;
			}
		}

		public virtual Color color {
			get { return colorValue; }
			set { colorValue = value; }
		}

		public virtual Material defaultMaterial {
			get { return defaultGraphicMaterial; }
		}

		/// <summary>The material set, else the default one.</summary>
		public virtual Material material {
			get { return materialValue != null ? materialValue : defaultMaterial; }
			set { materialValue = value; }
		}

		/// <summary>Whether raycasters find it under the pointer.</summary>
		public bool raycastTarget {
			get { return raycastTargetValue; }
			set { raycastTargetValue = value; }
		}

		public RectTransform rectTransform {
			get { return transform as RectTransform; }
		}

		/// <summary>The nearest Canvas at or above it.</summary>
		public Canvas canvas {
			get { return GetComponentInParent<Canvas>(); }
		}
	}

	public abstract class MaskableGraphic : Graphic {
	}
}
