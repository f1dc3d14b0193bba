// Stand-in for UnityEngine.UI.Text (the engine is not here): keeps its text and look; the device's screen print lists the active ones.
using System;

namespace UnityEngine.UI {
	public class Text : MaskableGraphic {
		[SerializeField] string textValue = "";
		[SerializeField] int fontSizeValue = 14;
		[SerializeField] TextAnchor alignmentValue = TextAnchor.UpperLeft;

		public virtual string text {
			get { return textValue; }
			set { textValue = value ?? ""; }
		}

		public int fontSize {
			get { return fontSizeValue; }
			set { fontSizeValue = value; }
		}

		public TextAnchor alignment {
			get { return alignmentValue; }
			set { alignmentValue = value; }
		}

		/// <summary>The width the text needs: no font here, so each character is half the font size wide.</summary>
		public virtual float preferredWidth {
			get {
				int longest = 0;
				foreach (string line in textValue.Split('\n')) longest = Math.Max(longest, line.Length);
				return longest * fontSizeValue * 0.5f;
			}
		}

		public override string ToString() {
			return name + " (Text: \"" + textValue + "\")";
		}
	}
}
