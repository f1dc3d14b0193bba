/*
 * A configurable level label whose properties forward to a UI Text component and its Canvas.
 * Colour and alpha are kept apart, so setting Color keeps the current alpha and Alpha changes only
 * transparency. SortingLayer maps two layer values onto named canvas sorting layers.
 */
using Butcher.Core;
using UnityEngine;
using UnityEngine.UI;
using Butcher.Game.Level;

namespace Butcher.Game.Objects {
    public class LevelText : PausableMonoBehaviour {

        [System.Serializable]
        public enum Layer {
            FOREGROUND,
            BACKGROUND
        }

        [SerializeField]
        private Canvas ownCanvas;

        [SerializeField]
        private Text text;

        [Spawner("Text")]
        public string Text {
            get {
                return text.text;
            }
            set {
                text.text = value;
            }
        }

        [Spawner(0.5f)]
        public float Alpha {
            get {
                return text.color.a;
            }
            set {
                var color = text.color;

                color.a = value;

                text.color = color;
            }
        }

        [Spawner]
        public Color Color {
            get {
                return text.color;
            }
            set {
                // Keeps the current alpha, so only Alpha can change transparency.
                value.a = Alpha;
                text.color = value;
            }
        }

        [Spawner(Layer.FOREGROUND)]
        public Layer SortingLayer {
            get {
                // Any canvas sorting layer other than LevelBackground, including an unexpected
                // name, is reported as FOREGROUND.
                if (ownCanvas.sortingLayerName == "LevelBackground") {
                    return Layer.BACKGROUND;
                }
                return Layer.FOREGROUND;
            }
            set {
                if (value == Layer.BACKGROUND) {
                    ownCanvas.sortingLayerName = "LevelBackground";
                } else {
                    ownCanvas.sortingLayerName = "LevelForeground";
                }
            }
        }

        private void Awake() {
            // This goes through the Color setter, so the text turns white but keeps the alpha
            // already set on the Text component.
            Color = new Color(1, 1, 1, 1);
        }
    }
}
