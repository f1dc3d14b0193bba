/*
 * Builds and refreshes the menu through the "menu" script. Awake runs the script once to generate
 * the menu. Each OnShow runs it again with a fresh callbacks object and passes the show data to
 * whatever onShowMenu the script registered. Awake also mirrors the configured audio volume into
 * SubMenu's menu sound volume.
 */
using System;
using UnityEngine;
using UnityShared.Menu;

namespace Butcher.Game.UI.Menu
{
	public class ButcherMenuRunner : MenuRunner
	{
		public class ScriptCallbacks
		{
			public Action<object> onShowMenu;
			public Action onGenerateMenu;
		}

		/// <summary>
		/// Static and replaced on each script run; the script fills it in, and it is cleared after
		/// generation and on hide.
		/// </summary>
		private static ScriptCallbacks callbacks = new ScriptCallbacks();

		private void Awake()
		{
			this.GetComponent<Canvas>().worldCamera = CameraUtils.SideScroller.Instance.attachedCamera;

			SubMenu.menuSoundsVolume = Config.audioVolume.Value;
			Config.audioVolume.onChange += OnAudioVolumeChange;

			PreGenerateMenu();
		}

		private void OnDestroy()
		{
			// Without this, the handler would stay attached to Config, so each destroyed runner
			// would leave one behind.
			Config.audioVolume.onChange -= OnAudioVolumeChange;
		}

		private static void OnAudioVolumeChange(object value)
		{
			// The change value must be a boxed float, or this cast throws.
			SubMenu.menuSoundsVolume = (float)value;
		}

		private void PreGenerateMenu()
		{
			callbacks = new ScriptCallbacks();
			ScriptRunner.RunScript("menu", new object[]
			{
				this.GetComponent<SubMenu>(),
				callbacks
			});
			if (callbacks.onGenerateMenu != null)
			{
				callbacks.onGenerateMenu();
			}
			callbacks = null;
		}

		public override void OnShow(SubMenu topLevel, object data)
		{
			callbacks = new ScriptCallbacks();
			ScriptRunner.RunScript("menu", new object[]
			{
				this.GetComponent<SubMenu>(),
				callbacks
			});
			if (callbacks.onShowMenu != null)
			{
				callbacks.onShowMenu(data);
			}
		}

		public override void OnHide()
		{
			callbacks = null;
		}
	}
}
