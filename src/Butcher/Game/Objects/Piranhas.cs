/*
 * Spawns a school of fish at offsets placed in the editor inside a box trigger, and drives each
 * fish toward actors that enter the box. The zone's trigger callbacks keep a shared victims list.
 * Each fish reads that list every fourth frame, picks the nearest actor it can see by raycast,
 * then steers, winds up and bites. Damage or a player weapon aimed at a fish throws it off course.
 * Spawn offsets travel as an "x,y;" string through PiranhaSpawnsCode, which the nested editor
 * reads and writes with the same two conversion helpers. Fish are built once in Start from
 * whatever offsets were set before it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityShared.Common;
using UnityShared.Sound;
using Butcher.Core;
using Butcher.CameraUtils;
using Butcher.InGameEditor;
using Butcher.Game.Level;
using Butcher.Game.Actors;

namespace Butcher.Game.Objects
{
	/// <summary>
	/// Piranhas spawn zone
	/// </summary>
	[RequireComponent(typeof(BoxCollider))]
	public class Piranhas : MonoBehaviour
	{
		/// <summary>
		/// Editor for the spawn offsets. Ctrl-click adds a point at the cursor, a plain click
		/// selects the nearest point so it can be dragged, and Alt-click deletes it. A change is
		/// reported only on deletion or mouse-up, not on every drag step.
		/// </summary>
		private class PointsCustomEditor : SpawnerCustomEditor
		{
			private List<Vector3> points;
			private bool gizmosChanged = false;
			
			/// <summary>
			/// Index into points of the point being dragged, or -1 when none.
			/// </summary>
			private int selected = -1;
			public override void DrawEditor (ref bool changed) {
				GUILayout.Label("CTRL - Create piranha");
				GUILayout.Label("ALT - Delete piranha");
				// Hands the flag over and clears it, so each edit is reported once.
				changed = gizmosChanged;
				gizmosChanged = false;
			}
			
			public override void DrawGizmos () {
				Color originalColor = GUI.color;
				GUI.color = Color.cyan;
				for(int i = 0; i < points.Count; i++){
					Vector2 point = spawner.transform.position + points[i];
					DrawPoint(point);
				}
				// Input is handled inside the gizmo pass, after the points have been drawn.
				HandleEvents();
				GUI.color = originalColor;
			}
			
			void HandleEvents () {
				Vector2 mouse = Pixelation.Instance.EditorCursorPosition;
				if(Event.current.type == EventType.MouseDown){
					if(EditorManager.Instance.IsCtrl){
						// Points are stored relative to the spawner, so they follow it when it
						// moves; DrawGizmos adds the position back.
						points.Add(mouse - (Vector2)spawner.transform.position);
						selected = points.Count-1;
					} else {
						// A negative result is treated below as no point near the cursor, using 8
						// as the search distance.
						selected = MathExt.ChooseClosest(points, mouse - (Vector2)spawner.transform.position, 8.0f);
						if(EditorManager.Instance.IsAlt){
							if(selected >= 0){
								points.RemoveAt(selected);
								selected = -1;
								gizmosChanged = true;
							}
						}
					}
				}
				if(Event.current.type == EventType.MouseDrag){
					if(selected >= 0){
						points[selected] = Pixelation.Instance.EditorCursorPosition - (Vector2)spawner.transform.position;
					}
				}
				if(Event.current.type == EventType.MouseUp){
					if(selected >= 0){
						selected = -1;
						gizmosChanged = true;
					}
				}
			}
			
			/// <summary>
			/// Uses the same format as PiranhaSpawnsCode, so the property can take the result
			/// unchanged.
			/// </summary>
			public override object GetData () {
				return Piranhas.PointsToString(points);
			}
			
			public override void SetData (object data) {
				points = Piranhas.StringToPoints(data.ToString());
			}
			
			/// <summary>
			/// Draws a "&gt;&lt;&gt;" label centred in a 30 by 30 rectangle at the point's screen
			/// position.
			/// </summary>
			private static void DrawPoint (Vector2 pos) {
				pos = Pixelation.Instance.GameWorldToScreen(pos);
				GUIStyle style = new GUIStyle(GUI.skin.label);
				style.alignment = TextAnchor.MiddleCenter;
				GUI.Label(new Rect(pos.x - 15.0f, pos.y - 15.0f, 30.0f, 30.0f), "><>", style);
			}
		}
		
		/// <summary>
		/// Acceleration is added toward the target each frame, and drag multiplies velocity each
		/// frame. At 0.95, a speed falls to about 0.6 of itself after 10 frames.
		/// </summary>
		private const float acceleration = 0.1f;
		private const float drag = 0.95f;
		
		/// <summary>
		/// Frames to attack
		/// </summary>
		private const int biteDelay = 40;
		
		[SerializeField]
		private FMODAudioSource biteSound;
		
		[SerializeField]
		private FMODAudioSource attackSound;
		
		[SerializeField]
		private FMODAudioSource splashSound;
		
		/// <summary>
		/// Fish sprite
		/// </summary>
		[SerializeField]
		private Sprite fishSprite;
		
		/// <summary>
		/// Attack sprites
		/// </summary>
		[SerializeField]
		private Sprite[] attackSprites;
		
		/// <summary>
		/// Material
		/// </summary>
		[SerializeField]
		private Material material;
		
		/// <summary>
		/// Piranha spawns
		/// </summary>
		private List<Vector3> piranhaSpawns = new List<Vector3>();
		
		/// <summary>
		/// Piranha spawn code
		/// </summary>
		[SpawnerCustomEditor(typeof(PointsCustomEditor))]
		[Spawner("0,0;16,0")]
		public string PiranhaSpawnsCode {
			get {
				return Piranhas.PointsToString(piranhaSpawns);
			}
			// Replaces the whole list, but fish are created only in Start, so a later set does not
			// add fish.
			set {
				piranhaSpawns = Piranhas.StringToPoints(value);
			}
		}
		
		/// <summary>
		/// Writes each point as truncated integers with a trailing ';', and drops z; for example
		/// (3.7, -2.2) becomes "3,-2;".
		/// </summary>
		private static string PointsToString (List<Vector3> points) {
			StringBuilder sb = new StringBuilder();
			for(int i = 0; i < points.Count; i++){
				Vector3 v = points[i];
				sb.Append((int)v.x);sb.Append(",");sb.Append((int)v.y);sb.Append(";");
			}
			return sb.ToString();
		}
		
		private static List<Vector3> StringToPoints (string value) {
			// The trailing ';' leaves an empty last piece, which the length check skips. A pair
			// that fails int.Parse is dropped silently, so "0,0;a,1;16,0;" yields two points.
			string[] points = value.Split(';');
			List<Vector3> ret = new List<Vector3>();
			for(int i = 0; i < points.Length; i++){
				string[] point = points[i].Split(',');
				if(point.Length == 2){
					try {
						Vector3 v = new Vector3(int.Parse(point[0]), int.Parse(point[1]));
						ret.Add(v);
					} catch (Exception) {}
				}
			}
			return ret;
		}
		
		/// <summary>
		/// Piranhas
		/// </summary>
		private Piranha[] piranhas;
		
		/// <summary>
		/// Water box collider
		/// </summary>
		private BoxCollider boxCollider;
		
		/// <summary>
		/// Each setter changes one axis and keeps the depth at 64. Both setters need boxCollider,
		/// which is assigned in Awake.
		/// </summary>
		[Spawner(64)]
		public float Width {
			get {
				return boxCollider.size.x;
			}
			set {
				boxCollider.size = new Vector3(value, boxCollider.size.y, 64.0f);
			}
		}

		[Spawner(64)]
		public float Height {
			get {
				return boxCollider.size.y;
			}
			set {
				boxCollider.size = new Vector3(boxCollider.size.x, value, 64.0f);
			}
		}
		
		/// <summary>
		/// Piranha component
		/// </summary>
		public class Piranha : MonoBehaviour
		{
			/// <summary>
			/// Set by CreatePiranha; the victims list, sprites and sounds are read from it.
			/// </summary>
			public Piranhas parent;
			/// <summary>
			/// A value from 0 to 3 that staggers which frame this fish scans for victims.
			/// </summary>
			public int num;
			
			/// <summary>
			/// Per-fish value from 0 to 1 that offsets the animation frame and the wobble phases,
			/// so fish don't move in sync.
			/// </summary>
			private float random;

			private float health = 100.0f;

			/// <summary>
			/// My victim
			/// </summary>
			PlatformerActor victim;

			/// <summary>
			/// Current velocity
			/// </summary>
			private Vector2 velocity = Vector2.zero;
			
			/// <summary>
			/// Sprite renderer component
			/// </summary>
			private SpriteRenderer spriteRenderer;
			
			private Vector3 oldPos;
			
			/// <summary>
			/// Bite progress
			/// </summary>
			private int biteProgress;
			
			/// <summary>
			/// Frames left during which the fish ignores victims.
			/// </summary>
			private int confusion;
			
			/// <summary>
			/// Count of overlapped liquid volumes; 0 means out of water.
			/// </summary>
			private int isSwimming;
			
			/// <summary>
			/// Stops the same volume from being counted twice.
			/// </summary>
			private List<Buoyancy> buoyances = new List<Buoyancy>();

			private void Start () {
				random = UnityEngine.Random.value;
				spriteRenderer = GetComponent<SpriteRenderer>();
			}

			/// <summary>
			/// Only hits taken while health is positive count, and each hit confuses the fish for
			/// 60 frames. A saw sends its HurtAmount, 80 by default, through this message: 100
			/// drops to 20, and a second hit kills the fish with gore and a splash.
			/// </summary>
			void DestroyMessage (DestructionData data) {
				if(health > 0.0f){
					health -= data.hurt;
					confusion = 60;
					if(health <= 0.0f){
						Utils.GoreExplosion(transform.position, data.force, null, 10, 0);
						parent.splashSound.PlayOneShot(transform.position);
						Destroy(gameObject);
					}
				}
			}
			
			/// <summary>
			/// Entering the first volume gives a downward kick.
			/// </summary>
			private void OnLiquidEnter (Buoyancy buoyancy) {
				if(!buoyances.Contains(buoyancy)){
					if(isSwimming == 0){
						velocity.y = -1.0f;
					}
					isSwimming ++;
					buoyances.Add(buoyancy);
				}
			}
			
			/// <summary>
			/// Leaving the last volume gives an upward hop and a horizontal speed from 0.5 to 0.9,
			/// keeping the old sign (Mathf.Sign(0) is 1).
			/// </summary>
			private void OnLiquidExit (Buoyancy buoyancy) {
				if(buoyances.Contains(buoyancy)){
					buoyances.Remove(buoyancy);
					isSwimming --;
					
					if(isSwimming == 0){
						velocity.y = 1.0f;
						velocity.x = Mathf.Sign(velocity.x) * UnityEngine.Random.Range(0.5f, 0.9f);
					}
				}
			}
			
			private void Update () {
				if(GameManager.IsPaused){
					return;
				}
				if(EditorManager.Instance.IsEditorMode){
					return;
				}
				
				// Saved so Collide can restore it if the move ends inside an obstacle.
				oldPos = transform.position;
				
				List<Victim> victims = parent.victims;
				// Choose victim
				PlatformerActor victim = this.victim;
				Vector2 move = Vector2.zero;
				// Squared distance to the current target; infinity means none yet.
				float victimDist = Mathf.Infinity;
				float dragMod = 1.0f;
				float accelerationMod = 1.0f;
				// A kept target is dropped once it is out of sight or no longer swimming.
				if(victim != null){
					bool isVisible = IsVictimVisible(victim, transform);
					if(isVisible){
						move = victim.SightPosition - (Vector2)transform.position;
						victimDist = move.sqrMagnitude;
						if(victim.platformer.isSwimming == 0){
							this.victim = null;
							victim = null;
						}
					} else {
						this.victim = null;
						victim = null;
					}
				}
				if(confusion <= 0){
					// Search actively
					if((GameManager.LevelFrames+num) % 4 == 0){
						for(int i = 0; i < victims.Count; i ++){
							Victim myVictim = victims[i];
							if(myVictim.actor == null){
								continue;
							}
							Vector2 v = myVictim.actor.SightPosition - (Vector2)transform.position;
							float dist = v.sqrMagnitude;
							bool isVisible = IsVictimVisible(myVictim.actor, transform);
							
							if(dist < victimDist && isVisible){
								victimDist = dist;
								move = v;
								victim = myVictim.actor;
								this.victim = myVictim.actor;
							}
						}
					}
				} else {
					// While confused, the fish is pushed 2 units away from its target and holds no
					// target.
					if(victim != null){
						velocity -= (victim.SightPosition - (Vector2)transform.position).normalized * 2.0f;
					}
					this.victim = null;
					victim = null;
					confusion --;
				}
				
				// A zero vector stays zero, so move adds nothing when there is no target.
				move = move.normalized;
				
				if(victim != null){
					// The attack frame advances every 4 frames; for example LevelFrames 40 and
					// random 0.25 give index (10 + 25) mod the sprite count.
					spriteRenderer.sprite = parent.attackSprites[((GameManager.LevelFrames/4 + (int)(random * 100.0f)) % parent.attackSprites.Length)];
					
					// 640 is squared, about 25.3 units. A fish lying in the front half of the
					// player's aim, mirrored by Direction, gets confused for 60 frames and is
					// pushed back.
					if(victimDist < 640.0f && victim.IsPlayer){
						if(victim.weapon != null){
							float weaponAngle = victim.weapon.transform.eulerAngles.z * Mathf.Deg2Rad;
							Vector2 targetDir = new Vector2(-(int)victim.Direction * Mathf.Cos(weaponAngle), Mathf.Sin(weaponAngle));
							float dot = Vector2.Dot(targetDir, move);
							if(dot > 0){
								confusion = 60;
								velocity -= (victim.SightPosition - (Vector2)transform.position).normalized * 0.5f;
							}
						}
					}
					
					// 312 is squared, about 17.7 units. During the 40-frame wind-up, acceleration
					// scales as (distance - 10) / 6 clamped at 0, and drag eases from 1 down to
					// 0.85. At distance 16 both are 1; at 13 they are 0.5 and 0.925.
					if(victimDist < 312.0f){
						if(biteProgress < biteDelay){
							accelerationMod *= Mathf.Max(0.0f, (Mathf.Sqrt(victimDist) - 10.0f) / 6.0f);
							dragMod *= Mathf.Max(0.85f, 0.15f * (Mathf.Sqrt(victimDist) - 10.0f) / 6.0f + 0.85f);
							biteProgress ++;
						} else {
							// After the wind-up the fish charges at double acceleration, and bites
							// within 4 units (squared 16). It bounces off, deals 15 damage and
							// restarts the wind-up.
							accelerationMod *= 2.0f;
							if(victimDist < 16.0f){
								velocity = UnityEngine.Random.insideUnitCircle * 1.4f;
								victim.HurtMessage(15.0f, transform.position, move);
								parent.biteSound.PlayOneShot(transform.position);
								biteProgress = 0;
							}
						}
					} else {
						// Leaving the range resets the wind-up.
						biteProgress = 0;
					}
					
					// About one frame in 333 plays the attack sound.
					if(UnityEngine.Random.value > 0.997f){
						parent.attackSound.PlayOneShot(transform.position);
					}
				} else {
					spriteRenderer.sprite = parent.fishSprite;
					biteProgress = 0;
					// Idle wander: a slow drift on sine and cosine with a per-fish phase, plus a
					// rare random kick.
					if(isSwimming > 0){
						velocity.x += Mathf.Cos(Time.time * 0.4f + random * 20.0f) * 0.01f;
						velocity.y += Mathf.Sin(Time.time * 0.71f + random * 11.3f) * 0.02f;
						if(UnityEngine.Random.value > 0.997f){
							velocity += UnityEngine.Random.insideUnitCircle * 1.1f;
						}
					}
				}
				
				// Out of water the fish falls at 0.071 per frame and the wind-up drag is
				// cancelled; steering happens only in water.
				if(isSwimming == 0){
					velocity.y -= (0.071f);
					dragMod = 1.0f;
				} else {
					if(victim != null){
						// Steers toward the target, adding a sideways sine wobble perpendicular to
						// move.
						velocity += move * acceleration * accelerationMod + new Vector2(move.y, -move.x) * Mathf.Sin(Time.time * (1.3f + random * 0.5f) + random * 7.123f) * 0.02f;
					}
				}
				velocity *= drag * dragMod;
				
				// The fish faces its direction of travel; at zero velocity Atan2 gives 0.
				float angle = Mathf.Atan2(velocity.y, velocity.x) * Mathf.Rad2Deg;
				transform.rotation = Quaternion.Euler(0.0f, 0.0f, angle);
				
				// Velocity is applied in the zone's local space, because the fish is parented to
				// the zone.
				transform.localPosition += (Vector3)velocity;
				
				Collide();
			}
			
			/// <summary>
			/// If the new position lies in a foreground obstacle, the fish goes back to oldPos and
			/// stops.
			/// </summary>
			private void Collide () {
				if(LevelManager.Instance.Foreground.CheckMask(transform.position, GameManager.levelObstacleMask)){
					velocity *= 0.0f;
					transform.position = oldPos;
				}
			}
			
			/// <summary>
			/// The target counts as visible when a ray from the fish to its sight position hits
			/// nothing on the obstacle mask.
			/// </summary>
			private static bool IsVictimVisible (PlatformerActor victim, Transform thisTransform) {
				Vector2 move = victim.SightPosition - (Vector2)thisTransform.position;
				return !Physics.Raycast(thisTransform.position, move, move.magnitude, GameManager.levelObstacleMask);
			}
		}
		
		/// <summary>
		/// Victim struct for registry
		/// </summary>
		private struct Victim
		{
			/// <summary>
			/// Equality compares only the collider, so OnTriggerExit can remove an entry using a
			/// Victim that holds just the collider.
			/// </summary>
			public Collider collider;
			public PlatformerActor actor;
			public override bool Equals (object obj) {
				if(obj is Victim){
					return ((Victim)obj).collider == collider;
				}
				return false;
			}
			
			public override int GetHashCode () {
				return base.GetHashCode();
			}
		}
		
		/// <summary>
		/// Victims in my territory
		/// </summary>
		private List<Victim> victims = new List<Victim>();
		
		/// <summary>
		/// Width and Height read and write this collider.
		/// </summary>
		private void Awake () {
			boxCollider = GetComponent<BoxCollider>();
		}
		
		private void Start () {
			// The array must exist before CreatePiranha runs, because num divides by its length.
			piranhas = new Piranha[piranhaSpawns.Count];
			for(int i = 0; i < piranhas.Length; i ++){
				piranhas[i] = CreatePiranha(piranhaSpawns[i], i);
			}
		}
		
		private void Update () {
			// Update victims
			int i = 0;
			// Removes entries whose actor is null, either destroyed or never present. The index
			// advances only when nothing was removed.
			while(i < victims.Count){
				if(victims[i].actor == null){
					victims.RemoveAt(i);
				} else {
					i ++;
				}
			}
		}
		
		/// <summary>
		/// The body is kinematic, so physics doesn't move the fish while its transform does. The
		/// Destroyable layer lets damage messages reach it.
		/// </summary>
		private Piranha CreatePiranha (Vector2 pos, int index) {
			GameObject go = new GameObject("piranha");
			Piranha pir = go.AddComponent<Piranha>();
			SpriteRenderer rend = go.AddComponent<SpriteRenderer>();
			BoxCollider box = go.AddComponent<BoxCollider>();
			Rigidbody rigid = go.AddComponent<Rigidbody>();
			rigid.isKinematic = true;
			rigid.constraints = RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY;
			box.size = new Vector3(4.0f, 2.0f, 10.0f);
			rend.sprite = fishSprite;
			rend.sortingLayerName = "Characters";
			rend.sortingOrder = -20;
			rend.sharedMaterial = material;
			pir.parent = this;
			// With false, pos stays an offset from the zone.
			go.transform.SetParent(transform, false);
			go.transform.localPosition = pos;
			go.layer = LayerMask.NameToLayer("Destroyable");
			// Spreads fish across the four scan phases; for example 6 fish get 0, 0, 1, 2, 2, 3.
			pir.num = 4*index/piranhas.Length;
			return pir;
		}
		
		public void DrawGizmo () {
			Utils.DrawAreaGizmo(transform.position, new Vector2(Width, Height), new Color(1.0f, 0.5f, 0.0f, 0.7f));
		}
		
		/// <summary>
		/// Every entering collider is added, including ones without an actor; Update prunes those.
		/// </summary>
		private void OnTriggerEnter (Collider c) {
			victims.Add(new Victim() {
				collider = c,
				actor = (c.attachedRigidbody != null ? c.attachedRigidbody.GetComponent<PlatformerActor>() : null)
			});
	    }
	    
	    /// <summary>
	    /// Removes the first entry whose collider matches.
	    /// </summary>
	    private void OnTriggerExit (Collider c) {
			victims.Remove(new Victim() {
				collider = c
			});
	    }
	}
}
