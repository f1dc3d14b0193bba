using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityShared.Menu {
    /// <summary>
    /// The part of a menu item that shows its setting's value (KeySetting, ValueSetting, NormalizedSetting...):
    /// a Text on its object or below it.
    /// </summary>
    public class ValueElement : UIBehaviour {
        private Text text;

        public void SetValue(string value) {
            if (text == null) {
                text = GetComponent<Text>();
                if (text == null) {
                    text = GetComponentInChildren<Text>(true);
                }
            }
            if (text != null) {
                text.text = value;
            }
        }
    }
}
