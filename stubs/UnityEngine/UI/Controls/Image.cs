// Stand-in for UnityEngine.UI.Image and RawImage (the engine is not here): keep the sprite or texture they show; nothing is drawn.
namespace UnityEngine.UI {
	public class Image : MaskableGraphic {
		public enum Type {
			Simple = 0,
			Sliced = 1,
			Tiled = 2,
			Filled = 3
		}

		[SerializeField] Sprite spriteValue;
		[SerializeField] Type typeValue = Type.Simple;
		[SerializeField] float fillAmountValue = 1;

		public Sprite sprite {
			get { return spriteValue; }
			set { spriteValue = value; }
		}

		public Type type {
			get { return typeValue; }
			set { typeValue = value; }
		}

		/// <summary>How much of a Filled image shows, 0 to 1.</summary>
		public float fillAmount {
			get { return fillAmountValue; }
			set { fillAmountValue = Mathf.Clamp01(value); }
		}
	}

	public class RawImage : MaskableGraphic {
		[SerializeField] Texture textureValue;

		public Texture texture {
			get { return textureValue; }
			set { textureValue = value; }
		}
	}
}
