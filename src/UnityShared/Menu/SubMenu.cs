using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityShared.Input;
using UnityShared.Sound;

namespace UnityShared.Menu {
    /// <summary>
    /// The component on the menu that builds it: pages of items, one page shown at a time. The menu script fills the pages
    /// (AddButton, AddToggle, AddValue, AddItem, AddSubMenu, AddPage), each item a UI element (a Button with its caption Text,
    /// and a Toggle or a ValueElement for settings) with an IMenuActionHandler attached to it, which is cleaned up when the
    /// item is destroyed. Back (the "back" action, or the cancel keys while allowBackWithKey) returns to the page before; on the
    /// first page it runs the "close" action when the script set one.
    /// </summary>
    public class SubMenu : MonoBehaviour {
        /// <summary>
        /// How the menu sounds and writes its texts.
        /// </summary>
        [Serializable]
        public class Style {
            public FMODAudioSource actionSound;
            public FMODAudioSource hoverSound;
            public bool upperCase = true;

            public string StylizeText(string text) {
                if (text == null) {
                    return string.Empty;
                }
                return upperCase ? text.ToUpper() : text;
            }
        }

        private class Page {
            public UIBehaviour panel;
            public List<UIBehaviour> items = new List<UIBehaviour>();
            // The item that opened the page: selected again when the page is left.
            public UIBehaviour opener;
        }

        private enum ItemKind {
            Button,
            Toggle,
            Value
        }

        /// <summary>
        /// The cancel keys go back a page; off while the menu waits for a key or runs without input.
        /// </summary>
        public static bool allowBackWithKey = true;

        /// <summary>
        /// Volume of the menu sounds, 0 to 1.
        /// </summary>
        public static float menuSoundsVolume = 1f;

        // The menu on screen, whose style PlayActionSound uses.
        private static SubMenu current;

        [SerializeField]
        private Style style = new Style();

        [SerializeField]
        private float itemSpacing = 24f;

        // Where the toggle or the value of an item sits, right of its caption.
        [SerializeField]
        private float valueOffset = 160f;

        private List<Page> pages = new List<Page>();
        private List<Page> openPages = new List<Page>();
        private Dictionary<string, Action> actions = new Dictionary<string, Action>();
        private int shownFrame = -1;

        public Style CurrentStyle {
            get {
                return style;
            }
        }

        /// <summary>
        /// The first page.
        /// </summary>
        public UIBehaviour Root {
            get {
                return RootPage.panel;
            }
        }

        /// <summary>
        /// The page on screen.
        /// </summary>
        public UIBehaviour CurrentPage {
            get {
                return TopPage.panel;
            }
        }

        public static void PlayActionSound() {
            if (current != null) {
                PlayMenuSound(current.style.actionSound);
            }
        }

        public static void PlayMenuSound(FMODAudioSource sound) {
            if (sound != null) {
                sound.PlayOneShot(sound.transform.position, menuSoundsVolume);
            }
        }

        /// <summary>
        /// A named action of the menu: "back" goes back a page; others are the ones set by SetAction. Null when there is none.
        /// </summary>
        public Action GetAction(string name) {
            if (name == "back") {
                return Back;
            }
            Action action;
            actions.TryGetValue(name, out action);
            return action;
        }

        public void SetAction(string name, Action action) {
            actions[name] = action;
        }

        /// <summary>
        /// A button with that caption running the handler, at the end of the page (null: the first page).
        /// </summary>
        public UIBehaviour AddButton(UIBehaviour page, string caption, IMenuActionHandler handler) {
            return AddNewItem(page, caption, handler, ItemKind.Button);
        }

        /// <summary>
        /// A button with a Toggle, for BoolSetting and EnumSetting.
        /// </summary>
        public UIBehaviour AddToggle(UIBehaviour page, string caption, IMenuActionHandler handler) {
            return AddNewItem(page, caption, handler, ItemKind.Toggle);
        }

        /// <summary>
        /// A button with a ValueElement, for KeySetting, ValueSetting, NormalizedSetting and the like.
        /// </summary>
        public UIBehaviour AddValue(UIBehaviour page, string caption, IMenuActionHandler handler) {
            return AddNewItem(page, caption, handler, ItemKind.Value);
        }

        /// <summary>
        /// Adds an item to the page info.parent (null: the first page): info.element, or a new button when it is null.
        /// With autoChangeText its first Text shows the caption, with autoPosition it goes below the page's last item;
        /// info.actionHandler is attached to it.
        /// </summary>
        public UIBehaviour AddItem(MenuItemInfo info) {
            Page page = FindPage(info.parent);
            UIBehaviour element = info.element;
            if (element == null) {
                element = CreateElement(info.caption, ItemKind.Button);
            }
            if (element.transform.parent != page.panel.transform) {
                element.transform.SetParent(page.panel.transform, false);
            }
            if (info.autoChangeText) {
                Text text = element.GetComponentInChildren<Text>(true);
                if (text != null) {
                    text.text = style.StylizeText(info.caption);
                }
            }
            if (info.autoPosition) {
                element.transform.localPosition = new Vector3(0f, -page.items.Count * itemSpacing, 0f);
            }
            page.items.Add(element);

            AttachStandardEvents(element);
            if (info.actionHandler != null) {
                AttachHandler(page, element, info.actionHandler);
            }
            // The first item of the page on screen takes the selection, for the keys to move from.
            if (page == TopPage && page.items.Count == 1) {
                SelectIn(page, null);
            }
            return element;
        }

        /// <summary>
        /// A new page, and a button with that caption on the page parent (null: the first page) that opens it.
        /// </summary>
        public UIBehaviour AddSubMenu(UIBehaviour parent, string caption) {
            Page subPage = CreatePage(caption);
            UIBehaviour opener = AddButton(parent, caption, new MenuCallback(() => Open(subPage.panel)));
            subPage.opener = opener;
            return subPage.panel;
        }

        /// <summary>
        /// Makes the element a page of its own (a level browser, say), hidden until Open shows it.
        /// </summary>
        public UIBehaviour AddPage(UIBehaviour element) {
            Page page = FindPageOrNull(element);
            if (page != null) {
                return element;
            }
            page = new Page();
            page.panel = element;
            element.transform.SetParent(transform, false);
            element.gameObject.SetActive(false);
            pages.Add(page);
            return element;
        }

        /// <summary>
        /// Shows that page on top of the open ones; a page already open is gone back to.
        /// </summary>
        public void Open(UIBehaviour pageElement) {
            Page page = FindPage(pageElement);
            Page top = TopPage;
            if (page == top) {
                SelectIn(page, null);
                return;
            }
            int index = openPages.IndexOf(page);
            if (index >= 0) {
                openPages.RemoveRange(index + 1, openPages.Count - index - 1);
            } else {
                openPages.Add(page);
            }
            top.panel.gameObject.SetActive(false);
            page.panel.gameObject.SetActive(true);
            SelectIn(page, null);
        }

        /// <summary>
        /// Goes back to the page before; on the first page runs the "close" action, if set.
        /// </summary>
        public void Back() {
            if (openPages.Count > 1) {
                Page left = TopPage;
                openPages.RemoveAt(openPages.Count - 1);
                left.panel.gameObject.SetActive(false);
                Page page = TopPage;
                page.panel.gameObject.SetActive(true);
                SelectIn(page, left.opener);
            } else {
                Action close;
                if (actions.TryGetValue("close", out close) && close != null) {
                    close();
                }
            }
        }

        /// <summary>
        /// Removes every page and item (their handlers are cleaned up) and the actions set, for the script to build the menu anew.
        /// </summary>
        public void Clear() {
            for (int i = 0; i < pages.Count; i++) {
                if (pages[i].panel != null) {
                    pages[i].panel.gameObject.SetActive(false);
                    Destroy(pages[i].panel.gameObject);
                }
            }
            pages.Clear();
            openPages.Clear();
            actions.Clear();
        }

        private void OnEnable() {
            current = this;
            shownFrame = Time.frameCount;
            if (openPages.Count > 0) {
                SelectIn(TopPage, null);
            }
        }

        private void OnDisable() {
            if (current == this) {
                current = null;
            }
        }

        private void Update() {
            // Not in the frame the menu came up: the key that opened it is still down.
            if (allowBackWithKey && Time.frameCount > shownFrame && GameInput.IsGroupDown(GameInput.menuCancel)) {
                Back();
            }
        }

        private Page RootPage {
            get {
                if (openPages.Count == 0) {
                    Page root = CreatePage("Main");
                    root.panel.gameObject.SetActive(true);
                    openPages.Add(root);
                }
                return openPages[0];
            }
        }

        private Page TopPage {
            get {
                return openPages.Count > 0 ? openPages[openPages.Count - 1] : RootPage;
            }
        }

        private Page FindPageOrNull(UIBehaviour pageElement) {
            for (int i = 0; i < pages.Count; i++) {
                if (pages[i].panel == pageElement) {
                    return pages[i];
                }
            }
            return null;
        }

        private Page FindPage(UIBehaviour pageElement) {
            if (pageElement == null) {
                return RootPage;
            }
            Page page = FindPageOrNull(pageElement);
            if (page == null) {
                throw new ArgumentException("Not a page of this menu: " + pageElement.name);
            }
            return page;
        }

        // A page is an empty panel (an Image with no colour) under the menu.
        private Page CreatePage(string name) {
            GameObject panelObject = new GameObject(name);
            panelObject.transform.SetParent(transform, false);
            Image panel = panelObject.AddComponent<Image>();
            panel.color = new Color(0f, 0f, 0f, 0f);
            panelObject.SetActive(false);

            Page page = new Page();
            page.panel = panel;
            pages.Add(page);
            return page;
        }

        private UIBehaviour AddNewItem(UIBehaviour page, string caption, IMenuActionHandler handler, ItemKind kind) {
            MenuItemInfo info = new MenuItemInfo();
            info.caption = caption;
            info.element = CreateElement(caption, kind);
            info.actionHandler = handler;
            info.parent = page;
            return AddItem(info);
        }

        // A Button with its caption Text first among its children (the Text that GetComponentInChildren finds), then the Toggle or
        // the value's Text with its ValueElement. The Toggle only shows the setting: the Button takes the input.
        private UIBehaviour CreateElement(string caption, ItemKind kind) {
            GameObject item = new GameObject(caption);
            item.transform.SetParent(transform, false);

            GameObject captionObject = new GameObject("Caption");
            captionObject.transform.SetParent(item.transform, false);
            captionObject.AddComponent<Text>().text = style.StylizeText(caption);

            if (kind == ItemKind.Toggle) {
                GameObject toggleObject = new GameObject("Toggle");
                toggleObject.transform.SetParent(item.transform, false);
                toggleObject.transform.localPosition = new Vector3(valueOffset, 0f, 0f);
                toggleObject.AddComponent<Toggle>().interactable = false;
            } else if (kind == ItemKind.Value) {
                GameObject valueObject = new GameObject("Value");
                valueObject.transform.SetParent(item.transform, false);
                valueObject.transform.localPosition = new Vector3(valueOffset, 0f, 0f);
                valueObject.AddComponent<Text>();
                valueObject.AddComponent<ValueElement>();
            }

            // The Button before the triggers, which look for their Selectable when they wake.
            Button button = item.AddComponent<Button>();
            item.AddComponent<MenuEventTriggers>();
            return button;
        }

        // The handlers look their parts up with GetComponentInChildren, which skips inactive objects: attach while the page is active.
        private void AttachHandler(Page page, UIBehaviour element, IMenuActionHandler handler) {
            GameObject panelObject = page.panel.gameObject;
            bool wasActive = panelObject.activeSelf;
            if (!wasActive) {
                panelObject.SetActive(true);
            }
            handler.AttachTo(element);
            if (!wasActive) {
                panelObject.SetActive(false);
            }
            element.gameObject.AddComponent<MenuActionHandlerEvents>().SetHandler(handler);
        }

        // The menu sounds on submit and selection; the pointer selects what it enters.
        private void AttachStandardEvents(UIBehaviour element) {
            Selectable selectable = element.GetComponent<Selectable>();
            MenuEventTriggers triggers = element.GetComponent<MenuEventTriggers>();
            if (selectable == null || triggers == null) {
                return;
            }
            Action<BaseEventData> onAction = delegate {
                PlayMenuSound(style.actionSound);
            };
            triggers.onSubmit += onAction;
            triggers.onPointerClick += onAction;
            triggers.onSelect += delegate {
                PlayMenuSound(style.hoverSound);
            };
            triggers.onPointerEnter += delegate {
                selectable.Select();
            };
        }

        // Selects the preferred item if it is on the page, else the page's first interactable item, else the page itself.
        private void SelectIn(Page page, UIBehaviour preferred) {
            Selectable selectable = null;
            if (preferred != null && page.items.Contains(preferred)) {
                selectable = Interactable(preferred);
            }
            for (int i = 0; i < page.items.Count && selectable == null; i++) {
                selectable = Interactable(page.items[i]);
            }
            if (selectable == null) {
                selectable = Interactable(page.panel);
            }
            if (selectable != null) {
                selectable.Select();
            }
        }

        private static Selectable Interactable(UIBehaviour element) {
            if (element == null || !element.gameObject.activeInHierarchy) {
                return null;
            }
            Selectable selectable = element.GetComponent<Selectable>();
            return selectable != null && selectable.IsInteractable() ? selectable : null;
        }
    }
}
