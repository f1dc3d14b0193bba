/*
 * Respawn checkpoint that becomes the active one when the player enters it while it is on.
 * Entering a new checkpoint uses up the previous active one, unless both share a non-empty group.
 * Groups are lists in a static dictionary, keyed by name, holding the members the player has
 * checked. Used checkpoints turn off, play a sound and shoot sparks. The static state lasts until
 * ResetCheckpoints. An ON circuit signal can turn it on.
 */
using Butcher.Core;
using Butcher.Game.Level;
using Butcher.Game.Particles;
using Butcher.InGameEditor;
using UnityEngine;
using System.Collections.Generic;
using UnityShared.Sound;
using UnityShared.Common;

namespace Butcher.Game.Objects
{
	/// <remarks>
	/// Spawner properties:
	/// height: Height of the checkpoint.
	/// group: Group identified by a String. Checkpoints with the same non-empty group will be unlocked/deleted together.
	/// </remarks>
	[RequireComponent(typeof(Animator))]
	[RequireComponent(typeof(Collider))]
	public class Checkpoint : CircuitElement
	{
		/// <summary>
		/// Outside editor mode, Start destroys the checkpoint when story difficulty is this value
		/// or higher in enum order.
		/// </summary>
		private const Difficulty disableOnDifficulty = Difficulty.Normal;

		[SerializeField]
		private UnityEngine.Vector2 respawnOffset = UnityEngine.Vector2.zero;

		[SerializeField]
		private FMODAudioSource activationSounds;

		[SerializeField]
		private FMODAudioSource destructionSounds;

		private BoxCollider ownCollider;

		private Animator ownAnimator;

		private bool isChecked;

		[Spawner(true)]
		public bool initialOn = true;
		private bool isOn;

		[Spawner(false)]
		private bool attachToDoorBelow = false;

		[Spawner("")]
		private string group = string.Empty;

		private bool isUsed;
		private List<Checkpoint> ownGroup;
		public static Checkpoint activeCheckpoint = null;
		private static Dictionary<string, List<Checkpoint>> groups = new Dictionary<string, List<Checkpoint>>();

		private ParticleSystemData sparkParticles;

		/// <summary>
		/// Reads and writes the box collider, so it needs Awake to have run first.
		/// </summary>
		[Spawner(16)]
		public float Height {
			get { return ownCollider.size.y; }
			set { ownCollider.size = new Vector3(ownCollider.size.x, value, ownCollider.size.z); }
		}

		public void DrawGizmo()
		{
			Utils.DrawAreaGizmo(transform.position + ownCollider.center, new UnityEngine.Vector2(ownCollider.size.x, Height), new Color(0f, 1f, 1f, 0.4f));
		}

		public UnityEngine.Vector2 RespawnPoint
		{
			get { return transform.position + (UnityEngine.Vector3)respawnOffset; }
		}

		/// <summary>
		/// When level changes, window layout changes, we must reset the static groups
		/// </summary>
		public static void ResetCheckpoints()
		{
			groups.Clear();
			activeCheckpoint = null;
		}

		void Awake()
		{
			sparkParticles = SharedParticleSystem.GetParticleSystem("Spark");

			ownAnimator = GetComponent<Animator>();
			ownCollider = GetComponent<BoxCollider>();
		}

		private void Start()
		{
			if (disableOnDifficulty <= SaveGame.saveData.storyDifficulty && !EditorManager.Instance.IsEditorMode) {
				Destroy(gameObject);
				return;
			}
			if (attachToDoorBelow && !EditorManager.Instance.IsEditorMode) {
				StartCoroutine(AttachToDoor());
			}
			if (initialOn) {
				this.SetOn(true);
			}

			// The first checkpoint of a name creates the shared list; later ones reuse it. Members
			// join it only when the player checks them.
			if(group != string.Empty && ownGroup == null && !groups.TryGetValue(group, out ownGroup)) {
				ownGroup = new List<Checkpoint>();
				groups[group] = ownGroup;
			}
		}
		
		private System.Collections.IEnumerator AttachToDoor()
        {
            var waitForFrame = new WaitForEndOfFrame();

            while (true)
            {
                RaycastHit hit;
                // Casts from 8 above down 16 units, covering 8 above and below; it retries each
                // frame until any obstacle is hit, but parents only to a Door.
                if (Physics.Raycast(transform.position + Vector3.up * 8, Vector3.down, out hit, 16, GameManager.levelObstacleMask))
                {
                    if(hit.collider.attachedRigidbody != null)
                    {
                        Door d = hit.collider.attachedRigidbody.gameObject.GetComponent<Door>();
                        if (d != null)
                        {
                            transform.SetParent(d.transform, true);
                        }
                    }
                    break;
                }
                yield return waitForFrame;
            }
        }

		private void OnTriggerEnter(Collider collider)
		{
			if(EditorManager.Instance.IsEditorMode) {
				return;
			}

			if (isChecked || isUsed) {
				return;
			}
			
			if (isOn && collider.attachedRigidbody != null && Level.ScriptEnvironment.CurrentLevel.player != null
			    && collider.attachedRigidbody.gameObject == Level.ScriptEnvironment.CurrentLevel.player.gameObject) {
				SetChecked(true);
				if (activeCheckpoint != null) {
                    // Within one non-empty group earlier checkpoints survive; crossing to another
                    // group or an ungrouped checkpoint uses up the old one's whole group.
                    if(activeCheckpoint.group != this.group || this.group == string.Empty)
					    activeCheckpoint.UseGroup();
				}
				activeCheckpoint = this;
				if(ownGroup != null) {
					ownGroup.Add(this);
				}
			}
		}

		public void Destroy()
		{
			Use();
		}
		
		public void UseGroup()
		{
			// Uses every checked member and empties the list; unchecked members of the group are
			// not affected.
			if(ownGroup != null) {
				for(int i = 0; i < ownGroup.Count; i++) {
					ownGroup[i].SetUsed();
				}
				ownGroup.Clear();
			}
			else {
				this.Use();
			}
		}
		
		public void Use()
		{
			if(isUsed) {
				return;
			}
			
			SetUsed();
			
			// Falls back to the most recently checked remaining member; for checked A, B, C with C
			// active, C.Use leaves A, B and makes B active.
			if (ownGroup != null) {
				ownGroup.Remove(this);
				if(ownGroup.Count > 0) {
					activeCheckpoint = ownGroup[ownGroup.Count - 1];
				}
			}
		}
		
		private void SetUsed()
		{
			// Repeat calls return here, so sounds and sparks happen once.
			if(isUsed)
				return;
			
			isUsed = true;
			SetChecked(false);
			SetOn(false);
			if(activeCheckpoint == this) {
				activeCheckpoint = null;
			}
			this.destructionSounds.PlayOneShot(transform.position);
			StartCoroutine(SparksShooting());
		}

        System.Collections.IEnumerator SparksShooting()
        {
			var frame = new WaitForEndOfFrame();

            for(int i = 0; i < 40; ++i)
            {
                // Emission fades over 40 frames: i=0 gives 3, i=20 gives 1.5, which rounds to 2,
                // and i=39 gives 0.
                int amount = Mathf.RoundToInt(3 * (1-((float)i/40)));

                for (int k = 0; k < amount; ++k)
                {
					SharedParticleSystem.Emit(sparkParticles, 1, RespawnPoint, Random.value * 300, Random.value * 0.05f);
                }

				yield return frame;
            }
        }

		override protected void ProcessSignal(CircuitSignal signal)
		{
			// Signals can only switch it on, never off, and used checkpoints ignore them.
			if (!isOn && !isUsed && signal == CircuitSignal.ON) {
				SetOn(true);
			}
		}
		
		private void SetChecked(bool b)
		{
			isChecked = b;
			ownAnimator.SetBool("IsChecked", b);

			if (b)
				this.activationSounds.PlayOneShot(transform.position);
		}

		public void SetOn(bool b)
		{
			isOn = b;
			ownAnimator.SetBool("IsOn", b);
		}
	}
}
