/*
 * Turns keyboard, mouse or gamepad input into the movement feed of the PlatformerActor it sits on,
 * once per frame. InitConfig runs at Start and again on every unpause. It reads Config and picks
 * keyboard or pad bindings, falling back to keyboard when no pad config exists. Update fills the
 * movement, jump, weapon, melee and interact flags, comparing several of them against the previous
 * frame, while UpdateAim sets the aim vector and the actor's facing. In gamepad mode the right
 * stick keeps a persistent aim direction, which OnRenderObject also uses to place the on-screen
 * cursor.
 */
using UnityEngine;
using UnityShared.Input;
using Butcher.CameraUtils;
using Butcher.Game.Actors;
using Butcher.Game.Objects;

namespace Butcher.Game.Components
{
	[RequireComponent(typeof(PlatformerActor))]
	public class PlayerController : MovementController
	{
		const float aimRadius = 48f;
		const int dashingFrameMin = 1, dashingFrameMax = 10, maxDashingCooldown = 60;

		/// <summary>
		/// Layers the AutoAim raycast tests when looking for foes.
		/// </summary>
		[SerializeField] private LayerMask foeMask;

		PlatformerActor player;
		/// <summary>
		/// Each group merges several bindings into one axis value; Update treats a group as active
		/// when that value exceeds 0.5.
		/// </summary>
		GameKeyGroup walkLeft = new GameKeyGroup(), walkRight = new GameKeyGroup(), jump = new GameKeyGroup(), jumpOff = new GameKeyGroup();
		/// <summary>
		/// Previous-frame button states, used to turn held buttons into single-frame presses.
		/// </summary>
		bool oldSubmitPressed = false, oldMeleePressed = false, oldJumpPressed = false;
		bool gamepad = false;
		GameKeyCode nextWeapon, prevWeapon, fire, melee, interact;
		GameKeyCode padAimLeft, padAimRight, padAimUp, padAimDown;
		/// <summary>
		/// Last right-stick direction that was strong enough to count; it persists when the stick
		/// returns to center.
		/// </summary>
		Vector2 gamepadAim = new Vector2(1, 0);
		/// <summary>
		/// Frames since a walk direction was last held: reset to zero while held, then counted up
		/// to maxDashingCooldown.
		/// </summary>
		int directionPressFrame;

		private void Awake()
		{
			player = GetComponent<PlatformerActor>();
			
		}

		private void Start()
		{
			InitConfig();
		}

		protected override void OnUnpauseGame()
		{
			base.OnUnpauseGame();
			// Rereads bindings, so Config values changed while paused apply on resume.
			InitConfig();
		}

		private void InitConfig()
		{
			feed.isAbsoluteAim = false;
			gamepad = Config.gamepadMode.Value;
			if (gamepad)
			{
				gamepadAim = new Vector2((int)player.Direction, 0);
			}

			if (Config.gamepadMode.Value)
			{
				// Pairs with OnRenderObject, which writes cursorPosition on each render while in
				// gamepad mode.
				Pixelation.Instance.useCustomCursorPosition = true;
				SetupPadConfig();
			}
			else
			{
				SetupPlayerConfig();
			}
		}

		private void SetupPlayerConfig()
		{
			walkLeft.keyCodes = new [] {Config.playerWalkLeft.Value};
			walkRight.keyCodes = new [] {Config.playerWalkRight.Value};
			jump.keyCodes = new [] {Config.playerJump.Value};
			jumpOff.keyCodes = new [] {Config.playerJumpOff.Value};
			fire = Config.playerFire.Value;
			melee = Config.playerMelee.Value;
			interact = Config.playerInteract.Value;
			nextWeapon = Config.playerNextWeapon.Value;
			prevWeapon = Config.playerPrevWeapon.Value;
		}

		private void SetupPadConfig()
		{
			var padConfig = GameManager.GetPreferredJoystickConfig();

			if (padConfig != null)
			{
				// Each movement group binds both the d-pad and the left stick, so either one
				// drives it.
				walkLeft.keyCodes = new[] {padConfig.dPadLeft.Value, padConfig.leftStickLeft.Value};
				walkRight.keyCodes = new[] {padConfig.dPadRight.Value, padConfig.leftStickRight.Value};
				jump.keyCodes = new[] {padConfig.dPadUp.Value, padConfig.leftStickUp.Value};
				jumpOff.keyCodes = new[] {padConfig.dPadDown.Value, padConfig.leftStickDown.Value};
				fire = padConfig.rightTrigger.Value;
				melee = padConfig.leftTrigger.Value;
				interact = padConfig.a.Value;
				nextWeapon = padConfig.b.Value;
				prevWeapon = padConfig.x.Value;
				padAimLeft = padConfig.rightStickLeft.Value;
				padAimRight = padConfig.rightStickRight.Value;
				padAimUp = padConfig.rightStickUp.Value;
				padAimDown = padConfig.rightStickDown.Value;
				gamepadAim = new Vector2((int) player.Direction, 0);
			}
			else
			{
				// With no pad config, gamepad mode is dropped until the next InitConfig and
				// keyboard bindings are loaded instead.
				Pixelation.Instance.useCustomCursorPosition = false;
				gamepad = false;
				SetupPlayerConfig();
			}
		}

		public override void Update()
		{
			// While paused, the movement and attack flags are cleared and the previous-frame
			// states are left untouched.
			if (GameManager.IsPaused)
			{
				feed.moveLeft = false;
				feed.moveRight = false;
				feed.jump = false;
				feed.jumpOff = false;
				feed.melee = false;
				feed.run = false;
				feed.shoot = false;
				feed.dashLeft = false;
				feed.dashRight = false;
				return;
			}


			if (GameInput.IsDown(Config.playerSuicide.Value))
			{
				player.HurtMessage(2000, player.CenterPosition, Vector2.up);
				GameManager.Instance.Explosion(player.CenterPosition, 2f, 48f);
			}

			if (gamepad)
			{
				var padLeft = GameInput.GetAxisValue(padAimLeft);
				var padRight = GameInput.GetAxisValue(padAimRight);
				var padUp = GameInput.GetAxisValue(padAimUp);
				var padDown = GameInput.GetAxisValue(padAimDown);
				// Opposite axes cancel, so left 0.2 and right 0.8 give x = 0.6; below magnitude
				// 0.3 the stick counts as centered and the old aim is kept.
				var newPadAim = new Vector2(-padLeft + padRight, -padDown + padUp);

				if (newPadAim.magnitude > .3f)
				{
					gamepadAim = newPadAim;
				}
			}
			else
			{
				for (int i = 0; i < 10; i++)
				{
					// Ten keys select weapons by HUD slot; (i + 9) % 10 maps i = 1 to slot 0 and i
					// = 0 to slot 9.
					if (GameInput.IsDown((GameKeyCode)(48 + i)))
					{
						player.UserSwitchToWeapon(WeaponManager.GetRankFromHUDIndex((i + 9) % 10));
					}
				}
			}

			var pressedNextWeapon = GameInput.IsDown(nextWeapon);
			var pressedPrevWeapon = GameInput.IsDown(prevWeapon);

			// Wheel ticks are ORed into the button presses: wheel-plus selects the previous weapon
			// and wheel-minus the next.
			if (Config.wheelForWeaponChange.Value)
			{
				pressedPrevWeapon = pressedPrevWeapon || GameInput.IsPressed(GameKeyCode.MouseWheelPlus);
				pressedNextWeapon = pressedNextWeapon || GameInput.IsPressed(GameKeyCode.MouseWheelMinus);
			}
				
			// Next wins when both fire in the same frame.
			if (pressedNextWeapon)
			{
				player.UserSwitchToNextWeapon();
			}
			else if (pressedPrevWeapon)
			{
				player.UserSwitchToPrevWeapon();
			}

			var left = GameInput.GetGroupAxisValue(walkLeft) > 0.5f;
			var right = GameInput.GetGroupAxisValue(walkRight) > 0.5f;

			// Dash and move flags restart false each frame and are set only by the held-direction
			// checks below.
			feed.dashLeft = false;
            feed.moveLeft = false;
			feed.dashRight = false;
            feed.moveRight = false;
			var oldJump = oldJumpPressed;
			// oldJumpPressed keeps the raw press, before the gamepad filter below clears
			// feed.jump.
			feed.jump = oldJumpPressed = GameInput.GetGroupAxisValue(jump) > 0.5f;
			feed.jumpOff = GameInput.GetGroupAxisValue(jumpOff) > 0.5f;

			// On a gamepad, jump is sent only on the first frame of a press; on keyboard it keeps
			// being sent while held.
			if (gamepad && oldJump && feed.jump)
			{
				feed.jump = false;
			}

			feed.shoot = GameInput.IsPressed(fire);
			var meleePressed = GameInput.IsPressed(melee);
			// Melee fires once per press, but dashing reads the held state, so holding melee while
			// walking sets the dash flag every frame.
			feed.melee = meleePressed && !oldMeleePressed;
			oldMeleePressed = meleePressed;

			if (left)
			{
				feed.dashLeft = meleePressed;
                feed.moveLeft = true;
				directionPressFrame = 0;
			}

			if (right)
			{
				feed.dashRight = meleePressed;
                feed.moveRight = true;
				directionPressFrame = 0;
			}

			if (directionPressFrame < maxDashingCooldown)
			{
				directionPressFrame++;
			}
			
			var interactPressed = GameInput.IsPressed(interact);
			// Interact is edge-triggered in the same way as melee.
			feed.interact = interactPressed && !oldSubmitPressed;
			oldSubmitPressed = interactPressed;
		}

		public override void UpdateAim()
		{
			if (gamepad)
			{
				feed.aim = gamepadAim;
			}
			else
			{
				// Fullscreen uses the LessLag variant of the game-local mouse position.
				feed.aim = Screen.fullScreen ? Pixelation.Instance.GameLocalMousePositionLessLag : Pixelation.Instance.GameLocalMousePosition;
				if (!player.IsPassenger)
				{
					// Subtracts the sight point's height above the actor's position from the aim's
					// y.
					feed.aim.y -= player.SightPosition.y - transform.position.y;
				}
			}

			// For passengers, aim becomes a world position by adding the camera follow target;
			// Vehicle.ProcessWeapon subtracts its weapon position again when isAbsoluteAim is set.
			if (player.IsPassenger)
			{
				feed.isAbsoluteAim = true;
				feed.aim += (Vector2) SideScroller.Instance.Following.position;
			}
			else
			{
				feed.isAbsoluteAim = false;
			}

			// Facing follows the sign of aim.x; exactly zero keeps the current direction.
			if (feed.aim.x < 0)
			{
				player.Direction = CharacterDirection.LEFT;
			}
			else if (feed.aim.x > 0)
			{
				player.Direction = CharacterDirection.RIGHT;
			}
		}

		/// <summary>
		/// Bends the aim toward a foe actor hit by a ray cast along it, up to the aim's length. It
		/// returns the aim unchanged when the hit has no rigidbody, lies within 8 units of the
		/// sight, or carries a Corpse. Otherwise the result is 20 percent of the hit offset plus 80
		/// percent of the aim; aim (100,0) with a hit offset of (50,10) gives (90,2).
		/// </summary>
		private Vector2 AutoAim(Vector2 ownAim)
		{
			RaycastHit hit;
			if (Physics.Raycast(new Ray(player.SightPosition, ownAim), out hit, ownAim.magnitude, foeMask))
			{
				var rigid = hit.collider.attachedRigidbody;
				if (rigid == null)
				{
					return ownAim;
				}

				if (((Vector2)hit.point - player.SightPosition).magnitude < 8)
				{
					return ownAim;
				}

				var foe = rigid.GetComponent<PlatformerActor>();
				if (foe != null)
				{
					var corpse = rigid.GetComponent<Corpse>();
					if (corpse == null)
					{
						return ((Vector2) hit.point - player.SightPosition) * 0.2f + ownAim * 0.8f;
					}
				}
			}

			return ownAim;
		}

		private void OnRenderObject()
		{
			if (!gamepad)
			{
				return;
			}

			// The cursor sits 48 units from the sight point along the stick direction, whatever
			// the stick's strength.
			var aim = gamepadAim.normalized * aimRadius;
			Pixelation.Instance.cursorPosition = Pixelation.Instance.GameWorldToScreen(player.SightPosition + aim);
		}
	}
}
