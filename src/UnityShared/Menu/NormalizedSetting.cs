/*
 * Shows a float setting as a whole number from 0 to 100 in steps of 5. The shown value is
 * round(value / scale) and the stored value is shown times scale. Right moves, left clicks and
 * submit step up, left moves and other clicks step down, and both directions wrap around.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityShared.IO;

namespace UnityShared.Menu {
    /// <summary>
    ///     Setting (0 ~ 100) + STEP (5 by default) as input <br/>
    ///     Where normalized user input is the interval between 0 ~ 100, <br/>
    ///     The normalized setting is the actual interval between 0 ~ 1. <br/>
    /// <para/>
    ///     Display the real setting (0 ~ 1) based on user input (0 ~ 100). <br/>
    /// </summary>
    public class NormalizedSetting : IMenuActionHandler {
        private const int step = 5;
        private int currentSetting = 0;
        private MenuEventTriggers triggers;
        private ValueElement value;
        /// <summary>
        /// Stored value for one displayed unit; with a scale of 0.01, displayed 100 stores 1.
        /// </summary>
        private float scale; // normalized setting
        private ISetting<float> setting;

        /// <param name="setting">0 etc setting</param>
        /// <param name="scale">the interval between 0 ~ 1</param>
        public NormalizedSetting(ISetting<float> setting, float scale) {
            this.setting = setting;
            this.scale = scale;
            Init();
        }

        private void OnSettingChange(object val) {
            // Recomputes the number from the stored float, so changes made elsewhere show up
            // rounded to the nearest unit.
            currentSetting = GetNormalized((float)val);
            if (value != null) {
                value.SetValue(currentSetting.ToString());
            }
        }

        private void Init() {
            setting.onChange += OnSettingChange;
        }

        public void AttachTo(UIBehaviour element) {
            triggers = element.GetComponent<MenuEventTriggers>();
            value = element.GetComponentInChildren<ValueElement>();
            currentSetting = GetNormalized(setting.Value);
            value.SetValue(currentSetting.ToString());
            triggers.onSubmit += OnSubmit;
            triggers.onPointerClick += OnPointerClick;
            triggers.onMove += OnMove;
        }

        private void OnMove(BaseEventData data) {
            AxisEventData axis = data as AxisEventData;
            // Only left and right change the value, each with the action sound; up and down are
            // ignored.
            if (axis.moveDir == MoveDirection.Left) {
                SubMenu.PlayActionSound();
                ExecuteReversed();
            }
            if (axis.moveDir == MoveDirection.Right) {
                SubMenu.PlayActionSound();
                Execute();
            }
        }

        private void OnPointerClick(BaseEventData data) {
            PointerEventData pointer = data as PointerEventData;
            if (pointer.button == PointerEventData.InputButton.Left) {
                Execute();
            } else {
                ExecuteReversed();
            }
        }

        private void OnSubmit(BaseEventData data) {
            Execute();
        }

        private int GetNormalized(float val) {
            // For example, 0.35 with a scale of 0.01 rounds to 35.
            return Mathf.RoundToInt(val / scale);
        }

        public void Execute() {
            currentSetting += step;
            // Wraps past the top: 100 + 5 gives 105, which resets to 0, so 100 is reachable and
            // the next step goes to 0.
            if (currentSetting > 100) {
                currentSetting = 0;
            }
            Apply();
        }

        public void ExecuteReversed() {
            currentSetting -= step;
            // Wraps past the bottom: 0 - 5 gives -5, which jumps to 100.
            if (currentSetting < 0) {
                currentSetting = 100;
            }
            Apply();
        }

        private void Apply() {
            // Snaps to a multiple of 5 by integer division, so a displayed 37 becomes 42 after a
            // step up and is stored as 40 times scale.
            currentSetting = (currentSetting / step) * step;
            // Writing the setting may raise onChange, which recomputes currentSetting from the
            // stored float.
            setting.Value = currentSetting * scale;
        }

        /// <summary>
        /// AttachTo must have run first, since triggers is only set there.
        /// </summary>
        public void CleanUp() {
            triggers.onSubmit -= OnSubmit;
            triggers.onPointerClick -= OnPointerClick;
            triggers.onMove -= OnMove;
            setting.onChange -= OnSettingChange;
        }
    }
}
