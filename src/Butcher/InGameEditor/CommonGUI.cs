/*
 * Immediate-mode IMGUI helpers for the in-game editor: typed value fields, color tint helpers,
 * buttons that can be disabled, and a pop-up drop-down list. AutoField picks a drawer from a type
 * table and falls back to an enum drop-down. The drop-down is split into two halves that share
 * static state. DropDown draws the button, records which list is open and later returns the picked
 * item; DrawVisibleContent, called after the rest of the frame's layout, shows that list as a
 * modal window whose DropDownWindow records the click. Only one list can be open at a time, keyed
 * by an ID from GetNextContentID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Butcher.InGameEditor
{    
    public static class CommonGUI
    {
        /// <summary>
        /// Sizes in pixels of one list entry. A column holds at most maxElementsInCol entries
        /// before the list wraps into a new column.
        /// </summary>
        private const int dropDownElementMinWidth = 64;
        private const int dropDownElementMinHeight = 20;
        private const int maxElementsInCol = 16;

        /// <summary>
        /// ID of the open drop-down, or -1 when none is open. DrawVisibleContent also uses it as
        /// the modal window ID.
        /// </summary>
        private static int visibleContentID = -1;
        private static Rect visibleArea;
        /// <summary>
        /// Set by DropDownWindow when an entry is clicked, and consumed by the next DropDown call
        /// made with the open ID.
        /// </summary>
        private static bool visibleAction = false;
        private static ICollection visibleCollection;
        /// <summary>
        /// While the list is open this holds the caller's selection, used for the marker; after a
        /// click it holds the clicked item.
        /// </summary>
        private static object visibleSelected;
        private static Func<object, string> dropDownConverter;
        private static GUI.WindowFunction visibleWindowFunc;

        /// <summary>
        /// Counter behind GetNextContentID, so each caller gets its own ID for a drop-down or a
        /// window.
        /// </summary>
        private static int nextContentID = 0;
        private static int computedElementWidth = 0;

        /// <summary>
        /// Drawers keyed by exact type. Each takes the boxed value and returns the value, edited or
        /// not.
        /// </summary>
        private static Dictionary<Type, Func<object, object>> typeDrawers = new Dictionary<Type, Func<object, object>>()
        {
            { typeof(bool), (val) => { return GUILayout.Toggle((bool)val, string.Empty); } },
            { typeof(string), (val) => { return GUILayout.TextField((string)val); } },
            { typeof(float), (val) => { return NumberField((float)val); } },
            { typeof(int), (val) => { return IntField((int)val); } },
            { typeof(Color), (val) => { return ColorField((Color)val); } },
            { typeof(Vector2), (val) => { return Vector2Field((Vector2)val); } },
        };

        /// <summary>
        /// Saved GUI.color values for PushColor and PopColor.
        /// </summary>
        private static Stack<Color> guiColors = new Stack<Color>(4);

        public static T AutoField<T>(T val)
        {
            Type t = typeof(T);
            return (T)AutoField(t, val);
        }
        public static object AutoField(Type t, object val, int id = -1)
        {
            // A value of another type is converted first. For example, an int 3 passed with t =
            // float becomes 3f, so the float drawer's cast succeeds.
            if (val.GetType() != t)
            {
                val = Convert.ChangeType(val, t);
            }
            if (typeDrawers.ContainsKey(t))
            {
                return typeDrawers[t](val);
            }
            else if (val.GetType().IsEnum && id >= 0)
            {
                return EnumField(val, id);
            }
            else
            {
                GUILayout.Label("[unsupported type]");
                return val;
            }
        }
        public static int GetNextContentID()
        {
            // Post-increment, so the first call returns 0, then 1, 2 and so on.
            return nextContentID++;
        }
        public static object EnumField(object val, int id)
        {
            return DropDown(id, Enum.GetValues(val.GetType()), val);
        }
        public static Vector2 Vector2Field(Vector2 v)
        {
            v.x = NumberField(v.x);
            v.y = NumberField(v.y);
            return v;
        }
        public static float NumberField(float val)
        {
            // The text is rebuilt from val each frame with two decimals, so typed text that does
            // not parse is dropped and the old value is kept. For example, "2.5" parses to 2.5 and
            // then shows as "2.50".
            string strResult = GUILayout.TextField(val.ToString("0.00"), GUILayout.Width(40));
            float parsed;
            if (GUI.changed && float.TryParse(strResult, out parsed))
            {
                val = parsed;
            }
            return val;
        }
        public static int IntField(int val)
        {
            string strResult = GUILayout.TextField(val.ToString(), GUILayout.Width(40));
            int parsed;
            if (GUI.changed && int.TryParse(strResult, out parsed))
            {
                val = parsed;
            }
            return val;
        }

        public static Color ColorField(Color c)
        {
            GUILayout.BeginVertical();
            Color oldColor = GUI.color;
            GUI.color = c;
            // The glyph block is drawn in the color being edited as a preview. GUI.color is
            // restored right after so the sliders are not tinted.
            GUILayout.Label("██████");
            GUI.color = oldColor;
            // Only r, g and b get sliders; alpha is passed through unchanged.
            c.r = ColorValue(c.r, "r");
            c.g = ColorValue(c.g, "g");
            c.b = ColorValue(c.b, "b");
            GUILayout.EndVertical();
            return c;
        }
        public static void PushColor()
        {
            guiColors.Push(GUI.color);
        }
        public static void PopColor()
        {
            // Popping with no saved colors leaves GUI.color unchanged.
            if (guiColors.Count > 0)
            {
                GUI.color = guiColors.Pop();
            }
        }
        public static Color GenerateSelected(Color c)
        {
            // Alpha pulses between 0.5 and 1.0 over Time.time, which gives a blinking highlight.
            c.a = 0.75f + 0.25f * Mathf.Sin(Time.time * 25f);
            return c;
        }
        private static float ColorValue(float val, string name)
        {
            GUILayout.BeginHorizontal();
            ValueLabel(name, val);
            // The slider works in 0..255 and is scaled back to 0..1. For example, 0.5 shows as
            // 127.5 and comes back as 0.5.
            val = GUILayout.HorizontalSlider(val * 255, 0, 255, GUILayout.Width(70)) / 255f;            
            GUILayout.EndHorizontal();
            return val;
        }
        public static void ValueLabel(string name, float val)
        {
            ValueLabel(name, val.ToString("0.0"));
        }
        public static void ValueLabel(string name, string val)
        {
            GUILayout.Label(name + " [" + val + "]");
        }
        public static float NumberSliderField(float val, float min, float max)
        {
            GUILayout.BeginHorizontal();
            val = GUILayout.HorizontalSlider(val, min, max, GUILayout.Width(70));
            // A typed value replaces the slider value in the same frame, and it is kept even when
            // it lies outside min..max.
            string strResult = GUILayout.TextField(val.ToString("0.0"), GUILayout.Width(40));
            float parsed;
            if (GUI.changed && float.TryParse(strResult, out parsed))
            {
                val = parsed;
            }
            GUILayout.EndHorizontal();
            return val;
        }

        public static T DropDown<T>(int dropDownID, ICollection items, T selectedObj,
            params GUILayoutOption[] options)
        {
            return DropDown(dropDownID, items, selectedObj, ConvertItemToString, options);
        }

        public static T DropDown<T>(int dropDownID, ICollection items, T selectedObj, Func<object, string> convertToString, 
            params GUILayoutOption[] options)
        {
            // The skin's shared Button style is switched to left-aligned text and restored after
            // the button is drawn, so other buttons keep their alignment.
            GUIStyle dropButtonStyle = GUI.skin.GetStyle("Button");
            TextAnchor anchorBackup = dropButtonStyle.alignment;
            dropButtonStyle.alignment = TextAnchor.MiddleLeft;

            // A null selection shows "...".
            GUIContent btnText = new GUIContent("▼ " + (selectedObj == null ? "..." : convertToString(selectedObj)));
            Rect rect = GUILayoutUtility.GetRect(btnText, dropButtonStyle, options);
            if (GUI.Button(rect, btnText))
            {
                // A click opens this list and closes any other, since only one ID is kept.
                visibleContentID = dropDownID;
            }
            dropButtonStyle.alignment = anchorBackup;

            if (dropDownID == visibleContentID)
            {
                // The area is computed only on repaint, when rect holds the laid-out position. It
                // is converted to screen coordinates because the list is drawn as a separate
                // window.
                if (Event.current.type == EventType.repaint)
                {
                    Vector2 screenPos = GUIUtility.GUIToScreenPoint(new Vector2(rect.x, rect.y));
                    computedElementWidth = Mathf.Max((int)rect.width, dropDownElementMinWidth);
                    // Example: a 50-pixel button widens to 64. 20 items need ceil(20/16) = 2
                    // columns, so the list is 128 wide and 20 * 16 = 320 tall.
                    int dropDownWidth = computedElementWidth * Mathf.CeilToInt(items.Count / (float)maxElementsInCol);
                    int dropDownHeight = dropDownElementMinHeight * Mathf.Min(maxElementsInCol, items.Count);
                    visibleArea = new Rect(screenPos.x, screenPos.y + rect.height, dropDownWidth, dropDownHeight);
                    // A list that would run past the bottom is moved up by the overflow. For
                    // example, yMax 700 on a 600-pixel screen moves it up by 100.
                    if (visibleArea.yMax > Screen.height)
                    {
                        visibleArea.y -= (visibleArea.yMax - Screen.height);
                    }
                }
                // These are refreshed each frame, so DrawVisibleContent shows this list's current
                // items and labels.
                dropDownConverter = convertToString;
                visibleWindowFunc = DropDownWindow;
                visibleCollection = items;

                // A click recorded by DropDownWindow is consumed here. The list closes,
                // GUI.changed is set so callers see the change, and the picked item is cast to T.
                if (visibleAction)
                {
                    visibleContentID = -1;
                    visibleAction = false;
                    GUI.changed = true;
                    return visibleSelected != null ? (T)visibleSelected : default(T);
                }
                else
                {
                    // With no click, the caller's value is remembered so the window can mark it.
                    visibleSelected = selectedObj;
                }
            }
            return selectedObj;
        }
        private static string ConvertItemToString(object obj)
        {
            return obj.ToString();
        }
        public static void DrawVisibleContent()
        {
            if (visibleContentID != -1)
            {
                GUI.ModalWindow(visibleContentID, visibleArea, visibleWindowFunc, string.Empty, GUI.skin.box);
                Event ev = Event.current;
                // After the modal window is drawn, an event of type Ignore with the mouse outside
                // the list area closes the list.
                if (!visibleArea.Contains(ev.mousePosition) && ev.type == EventType.Ignore)
                {
                    visibleContentID = -1;
                }
            }
        }
        private static void DropDownWindow(int id)
        {
            int elementCount = 0;
            float offsetY = 0.0f;
            float offsetX = 0.0f;
            foreach (object obj in visibleCollection)
            {
                // Equals compares boxed values, so the marker also works for enums and other value
                // types.
                bool isSelected = obj.Equals(visibleSelected);
                // The width is large so labels are not cut short by the rect.
                Rect elementRect = new Rect(offsetX + 4, offsetY, 9000, dropDownElementMinHeight);
                GUI.Label(elementRect, (isSelected ? "▸ " : "  ") + dropDownConverter(obj));
                // A mouse-up inside an entry records the pick, and DropDown returns it on its next
                // call.
                if (Event.current.type == EventType.MouseUp && elementRect.Contains(Event.current.mousePosition))
                {
                    visibleAction = true;
                    visibleSelected = obj;
                }
                offsetY += dropDownElementMinHeight;
                elementCount++;
                // After every 16 entries the next entry starts a new column, one element width to
                // the right.
                if (elementCount % maxElementsInCol == 0)
                {
                    offsetY = 0.0f;
                    offsetX += computedElementWidth;
                }
            }
        }

        public static bool EnabledButton(GUIContent content, bool enabled, params GUILayoutOption[] options)
        {
            // A control drawn while GUI.enabled is false cannot be pressed. GUI.enabled is then
            // set to true, not back to its earlier value.
            GUI.enabled = enabled;
            bool pressed = GUILayout.Button(content, options);
            GUI.enabled = true;
            return pressed;
        }
        public static bool EnabledButton(string text, bool enabled, params GUILayoutOption[] options)
        {
            return EnabledButton(new GUIContent(text), enabled, options);
        }
        public static bool EnabledButton(Texture image, bool enabled, params GUILayoutOption[] options)
        {
            return EnabledButton(new GUIContent(image), enabled, options);
        }
    }
}
