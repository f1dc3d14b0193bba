/*
 * Builds one hideout's column of level buttons from its config and handles choosing among them.
 * Setup instantiates one button per level, stacks the buttons downward, and hooks submit and click
 * to a shared callback. That callback reports completed, existing levels to the parent
 * LevelBrowser's onLevelChoose and shows a temporary inactive marker for the others. OnEnable
 * marks every button completed. BlinkLevel marks all buttons uncompleted and blinks one, so clicks
 * only show the marker until the slide is enabled again.
 */
using Butcher;
using Butcher.Game.Level;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityShared.Common;
using UnityShared.Menu;

namespace Butcher.Game.UI.Menu
{
	public class HideoutSlide : MonoBehaviour
	{
		[SerializeField]
		private Selectable hideoutNameButton;
		[SerializeField]
		private Text hideoutNameText;

		[SerializeField]
		private LevelButton levelButtonPrefab;
		[SerializeField]
		private Transform buttonContainer;
		[SerializeField]
		private GameObject inactiveLevel;
		[SerializeField]
		private int distanceBetweenButtons = 34;

		private string key = string.Empty;

		/// <summary>
		/// Keyed by level name; a repeated name overwrites the earlier entry, which leaves that
		/// button in the scene but untracked.
		/// </summary>
		private Dictionary<string, LevelButton> levelNameToButton = new Dictionary<string, LevelButton>();

		public string HideoutName { get { return key; } }

		public void Setup(LevelBrowser parent, LevelBrowser.HideoutConfig config)
		{
			// levelNames and captions are parallel arrays; on a length mismatch nothing is built,
			// not even the hideout name.
			if (config.levelNames.Length != config.captions.Length)
			{
				Debug.LogError("Hideout config error: levelNames.Length != captions.Length");
				return;
			}

			hideoutNameText.text = config.name;
			this.key = config.key;
			parent.AttachStandardEvents(hideoutNameButton);

			Vector2 position = Vector2.zero;
			// Each button sits distanceBetweenButtons lower than the last: with 34, they sit at y
			// 0, -34 and -68.
			for (int i=0; i<config.levelNames.Length; ++i)
			{
				string levelName = config.levelNames[i];
				string caption = config.captions[i];

				LevelButton levelButton = GameObject.Instantiate(levelButtonPrefab);
				levelButton.transform.SetParent(buttonContainer, false);
				levelButton.transform.localPosition = position;
				levelButton.levelName = levelName;
				levelButton.LoadThumbnail(levelName);
				levelButton.completedColor = config.completedColor;
				levelButton.SetCaption(caption);
				parent.AttachStandardEvents(levelButton.GetComponent<ExposedButton>());

				// levelButton and levelName are declared inside the loop, so each callback
				// captures its own button and name.
				Action<BaseEventData> buttonCallback = delegate(BaseEventData eventData)
				{
					// Completion is read at click time, so BlinkLevel and OnEnable change what a
					// click does after setup.
					if (levelButton.IsCompleted)
					{
						if (LevelIO.LevelExists(levelName))
						{
							if (parent.onLevelChoose != null)
							{
								parent.onLevelChoose(this.key, levelName);
							}
						}
						else
						{
							Debug.LogError("Level doesn't exist: " + levelName);
						}
					}
					else
					{
						// Only the y of the clicked button is used.
						PlayInactive(levelButton.transform.localPosition);
					}
				};

				MenuEventTriggers triggers = levelButton.GetComponent<MenuEventTriggers>();
				triggers.onSubmit += buttonCallback;
				triggers.onPointerClick += buttonCallback;

				position.y -= this.distanceBetweenButtons;

				this.levelNameToButton[levelName] = levelButton;
			}
		}

		public void PlayInactive(Vector3 position)
		{
			Vector3 oldPos = inactiveLevel.transform.localPosition;
			// Keeps the marker's x and z and lines it up vertically with the button.
			oldPos.y = position.y;
			inactiveLevel.transform.localPosition = oldPos;
			inactiveLevel.SetActive(true);

			// Restarts the three-second hide timer, so repeated clicks keep the marker up.
			CancelInvoke("HideInactive");
			Invoke("HideInactive", 3f);
		}

		private void HideInactive()
		{
			inactiveLevel.SetActive(false);
		}

		private void OnEnable()
		{
			// Each time the slide is enabled, the marker starts hidden and every button starts
			// completed.
			inactiveLevel.SetActive(false);

			foreach (KeyValuePair<string, LevelButton> pair in this.levelNameToButton)
			{
				pair.Value.IsCompleted = true;
			}
		}

		public bool ContainsLevel(string name)
		{
			return this.levelNameToButton.ContainsKey(name);
		}

		public void BlinkLevel(string name)
		{
			foreach (LevelButton button in this.levelNameToButton.Values)
			{
				button.IsCompleted = false;
			}

			LevelButton levelButton;
			if (this.levelNameToButton.TryGetValue(name, out levelButton))
			{
				levelButton.BlinkNextLevel();
			}
		}

		public void SelectFirstButton()
		{
			this.hideoutNameButton.Select();
		}
	}
}
