/*
 * Shows a carousel of hideout slides, one visible at a time, and starts a chosen level. AddHideout
 * creates one slide per config; the first slide added becomes the selected, visible one.
 * Select(int) hides the current slide, shows the target and, in MENU mode, focuses the target's
 * first button. Next, Prev and Update's left/right input all route through Select. Initialize must
 * run before the Next, Prev and Exit buttons can play menu sounds, and sounds play only in MENU
 * mode when a parent SubMenu style was found.
 */
using UnityEngine;
using UnityShared.Input;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityShared.Menu;
using System;
using System.Collections.Generic;
using Butcher.Game;
using Butcher.Game.Level;

namespace Butcher.Game.UI.Menu
{
	public class LevelBrowser : Selectable
	{
		/// <summary>
		/// Each slide's Setup receives one of these; the arrays default to empty rather than null.
		/// </summary>
		public class HideoutConfig
		{
			public string key = string.Empty;
			public string name = string.Empty;
			public Color completedColor = new Color32(78, 56, 36, 255);
			public string[] levelNames = new string[0];
			public string[] captions = new string[0];
		}

		public enum Mode
		{
			INTERMISSION,
			MENU
		}

		[SerializeField]
		private Transform slideContainer;
		private List<HideoutSlide> slides = new List<HideoutSlide>();
		/// <summary>
		/// A value of -1 means no slide has been added yet; AddHideout replaces it with 0 when the
		/// first slide arrives.
		/// </summary>
		private int selected = -1;
		[SerializeField]
		private HideoutSlide slidePrefab;
		[SerializeField]
		private Selectable nextButton;
		[SerializeField]
		private Selectable prevButton;
		[SerializeField]
		private Selectable exitButton;
		[SerializeField]
		private Text skulls;
		/// <summary>
		/// Captured once in Initialize; it stays null when there is no SubMenu parent, and that
		/// silences every sound handler below.
		/// </summary>
		private SubMenu.Style parentMenuStyle;
		private SubMenu parentSubMenu;

		private Mode mode;


		public Action<string, string> onLevelChoose;



		//########## USER INPUT ##########

		public override void Select()
		{
			// base.Select is called only when an EventSystem exists.
			if (EventSystem.current != null)
			{
				base.Select();
			}
			if (mode == Mode.MENU && selected >= 0)
			{
				slides[selected].SelectFirstButton();
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			// In the main menu the level's objects container is hidden while the browser is
			// enabled, and OnDisable shows it again.
			if(GameManager.Instance.State == GameState.MAIN_MENU && LevelManager.Instance.ObjectsContainer != null)
				LevelManager.Instance.ObjectsContainer.gameObject.SetActive(false);


			//Actualizar skulls
			skulls.text = "SKULLS: " + SaveGame.saveData.GetSkullsAmount()+"/"+SkullTrophies.maxSkulls;
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			if(GameManager.Instance.State == GameState.MAIN_MENU && LevelManager.Instance.ObjectsContainer != null)
				LevelManager.Instance.ObjectsContainer.gameObject.SetActive(true);
		}

		public void PrepareSlide()
		{
			//Select the current hideout slide
			if(mode == Mode.MENU) {
				// FindIndex returns -1 when no slide matches the saved hideout, and Select ignores
				// -1, so the current slide stays shown.
				var hideoutIndex = slides.FindIndex(slide => slide.HideoutName == SaveGame.saveData.currentHideout);
				Select(hideoutIndex);
			}
		}

		public void SetMode(Mode m)
		{
			var showButtons = m == Mode.MENU;
			exitButton.gameObject.SetActive(showButtons);
			nextButton.gameObject.SetActive(showButtons);
			prevButton.gameObject.SetActive(showButtons);
			mode = m;
		}

		/// <summary>
		/// The game is saved first and then the save context is switched; difficulty and hideout
		/// are written only after that, so they go into saveData as it stands after the switch.
		/// </summary>
		public void StartLevel(Difficulty difficulty, string hideout, string level)
		{
			SaveGame.Save();

			SaveGame.SetSaveContext(SaveContextMode.LEVEL_BROWSER);
			SaveGame.saveData.storyDifficulty = difficulty;
			SaveGame.saveData.currentHideout = hideout;
			
			GameManager.Instance.ResetCountingTime();
			GameManager.Instance.StartGameNoLevelBrowser(level);
		}

		public bool NextLevel(string levelName)
		{
			// Returns false and changes nothing when no slide contains the level.
			var slideIndex = slides.FindIndex(hs => hs.ContainsLevel(levelName));
			if(slideIndex >= 0) 
			{
				Select(slideIndex);
				var slide = slides[slideIndex];
				slide.BlinkLevel(levelName);
				return true;
			}
			return false;
		}

        public void AddHideout(HideoutConfig config)
		{
			var slide = Instantiate(slidePrefab);
			slide.transform.SetParent(slideContainer, false);
			slide.Setup(this, config);

			// The first slide added gets index 0 and stays visible, and every later slide starts
			// hidden.
			if(selected == -1) 
			{
				selected = slides.Count;
				slide.gameObject.SetActive(true);
			}
			else 
			{
				slide.gameObject.SetActive(false);
			}

			slides.Add(slide);
		}

		/// <summary>
		/// Handlers are added with +=, so calling this again attaches duplicate sound handlers.
		/// </summary>
		public void Initialize()
		{
			AttachStandardEvents(nextButton);
			AttachStandardEvents(prevButton);
			AttachStandardEvents(exitButton);

			parentSubMenu = GetComponentInParent<SubMenu>();
			if(parentSubMenu != null){
				parentMenuStyle = parentSubMenu.CurrentStyle;
			} else {
				parentMenuStyle = null;
			}
		}



		//########## MENU NAVIGATION ##########

		void Update()
		{
			if (GameInput.IsGroupDown(GameInput.menuLeft)) {
				Prev();
			}
			if (GameInput.IsGroupDown(GameInput.menuRight)) {
				Next();
			}
		}

		public void Back()
		{
			if (parentSubMenu != null) {
				var back = parentSubMenu.GetAction("back");
				back.Invoke();
			}
		}

		public void Next()
		{
			// The index wraps around: with 3 slides and selected 2, (2+1)%3 gives 0. At least one
			// slide is required, because % 0 throws.
			Select((selected + 1) % slides.Count);
		}

		public void Prev()
		{
			// Adding Count before subtracting keeps the result non-negative: with 3 slides and
			// selected 0, (0+3-1)%3 gives 2.
			Select((selected + slides.Count - 1) % slides.Count);
		}
		
		public void Select(int index)
		{
			if (index < 0 || index >= slides.Count)
			{
				return;
			}
			
			// The old slide is hidden first, so when index equals selected the same slide is
			// switched off and then on again.
			slides[selected].gameObject.SetActive(false);

			slides[index].gameObject.SetActive(true);
			if(mode == Mode.MENU) {
				slides[index].SelectFirstButton();
			}

			selected = index;
		}
		
		public void Select(string hideoutName)
		{
			slides.FindIndex(hs => hs.HideoutName == hideoutName);
		}



		public void AttachStandardEvents(UIBehaviour element)
		{
			Selectable sbl = element.GetComponent<Selectable>();
			if (sbl == null)
			{
				return;
			}
			MenuEventTriggers trigger = element.GetComponent<MenuEventTriggers>();
			if (trigger == null)
			{
				return;
			}
			// Submit and pointer click share the action sound.
			trigger.onSubmit +=			StandardOnSubmit(sbl);
			trigger.onPointerClick +=	StandardOnSubmit(sbl);
			trigger.onSelect +=			StandardOnSelect(sbl);
			trigger.onPointerEnter +=	StandardOnPointerEnter(sbl);
		}

		private Action<BaseEventData> StandardOnSubmit(Selectable s)
		{
			return delegate { 
				if(parentMenuStyle != null && mode == Mode.MENU){ 
					SubMenu.PlayMenuSound(parentMenuStyle.actionSound); 
				}
			};
		}

		private Action<BaseEventData> StandardOnSelect(Selectable s)
		{
			return delegate { 
				if(parentMenuStyle != null && mode == Mode.MENU){ 
					SubMenu.PlayMenuSound(parentMenuStyle.hoverSound); 
				}
			};
		}

		private Action<BaseEventData> StandardOnPointerEnter(Selectable s)
		{
			// Hovering with the pointer moves the selection to that element.
			return delegate { s.Select(); };
		}
	}
}
