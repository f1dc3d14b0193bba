/*
 * Drives an actor's separate legs and torso Animators and sprites, writing most parameters to both
 * so the halves stay in step. Callers set movement flags and aim: LookAt stores an angle and picks
 * a torso sprite, Shoot and Melee push recoil values, and IsLowHealth and HurtBlink steer a colour
 * tint. Update eases the recoil values and tint and forwards velocityY. LateUpdate then applies
 * aim rotation, recoil offsets and the aim sprite, but only while the torso is in an idle or
 * walking state. The component disables itself while its renderer is offscreen, which pauses
 * Update and LateUpdate.
 */
namespace Butcher.Game.Animations {
  using Butcher.Core.GameMath;
  using UnityEngine;

  public class ActorAnimation : MonoBehaviour {
    [SerializeField]
    private Animator legsAnim;

    [SerializeField]
    private SpriteRenderer torso;

    [SerializeField]
    private Animator torsoAnim;

    private SpriteRenderer legs;

    [SerializeField]
    private Transform weaponSpot;

    [SerializeField]
    private Transform visualWeaponSpot;

    public Transform weapon;

    [SerializeField]
    private Sprite[] torsoVariants;

    /// <summary>
    /// Set by LookAt; while null, LateUpdate leaves the torso sprite as the Animator set it.
    /// </summary>
    private Sprite aimVariant;

    /// <summary>
    /// Torso recoil offset, reset in Shoot and Melee and eased back toward its target each Update
    /// by ProcessLinearFixed.
    /// </summary>
    private LazyVector2 torsoKickback;

    /// <summary>
    /// Weapon recoil distance, capped at 4 by Shoot, eased toward its target like torsoKickback.
    /// </summary>
    private LazyFloat weaponKickback;

    [HideInInspector]
    public float weaponAngle;

    [SerializeField]
    private Color healthyColor = Color.white;

    [SerializeField]
    private Color dyingColor = new Color(1f, 0.25f, 0.25f, 1f);

    /// <summary>
    /// Blend weight between dyingColor (0) and healthyColor (1); Update steps hurtColor toward
    /// targetHurtColor.
    /// </summary>
    private float targetHurtColor = 1f;

    private float hurtColor = 1f;

    // Stored layers to ensure that the sprite renderers are always restored properly even if the layer changes unexpectedly
    // (otherwise aiming/climbing glitches can happen).
    private int torsoSortingLayerID = -1;
    private int legsSortingLayerID = -1;

    /// <summary>
    /// Reads the torso's layer first, then the legs', and returns an empty string if neither
    /// exists; the setter writes to both.
    /// </summary>
    public string SortingLayer {
      get {
        if(this.torso != null) {
          return this.torso.sortingLayerName;
        } else if(this.legs != null) {
          return this.legs.sortingLayerName;
        }
        return string.Empty;
      }
      set {
        if(this.torso != null) {
          this.torso.sortingLayerName = value;
        }
        if(this.legs != null) {
          this.legs.sortingLayerName = value;
        }
      }
    }

    /// <summary>
    /// Saves each renderer's current layer ID before overriding it, for RestoreSortingLayer to put
    /// back. Calling this twice without restoring saves the temporary layer instead.
    /// </summary>
    public void SetTempSortingLayer(string sortingLayer) {
      if(this.torso != null) {
        this.torsoSortingLayerID = this.torso.sortingLayerID;
        this.torso.sortingLayerName = sortingLayer;
      }
      if(this.legs != null) {
        this.legsSortingLayerID = this.legs.sortingLayerID;
        this.legs.sortingLayerName = sortingLayer;
      }
    }

    public void RestoreSortingLayer() {
      if(this.torso != null) {
        this.torso.sortingLayerID = this.torsoSortingLayerID;
      }
      if(this.legs != null) {
        this.legs.sortingLayerID = this.legsSortingLayerID;
      }
    }

#region moving
    /// <summary>
    /// Each hash is computed once and must match a parameter or state name in the Animator
    /// controllers.
    /// </summary>
    private static int velocityYHash = Animator.StringToHash("VelocityY");
    private static int mirrorHash = Animator.StringToHash("Mirror");
    private static int walkingHash = Animator.StringToHash("Walking");
    private static int jumpingHash = Animator.StringToHash("Jumping");
    private static int meleeHash = Animator.StringToHash("Melee");
    private static int legsIdleHash = Animator.StringToHash("Idle");
    private static int torsoIdleHash = Animator.StringToHash("TorsoIdle");
    private static int torsoWalkingHash = Animator.StringToHash("TorsoWalking");
    private static int torsoMeleeHash = Animator.StringToHash("TorsoMelee");

    // For use in Update().
    public float velocityY;

    /// <summary>
    /// Like Jumping, Running, Mirror and Speed, the getter reads only the legs Animator (false or 0
    /// without one), while the setter writes to both.
    /// </summary>
    public bool Walking {
      get {
        return this.legsAnim != null ? this.legsAnim.GetBool(walkingHash) : false;
      }
      set {
        if(this.legsAnim != null) {
          this.legsAnim.SetBool(walkingHash, value);
        }
        if(this.torsoAnim != null) {
          this.torsoAnim.SetBool(walkingHash, value);
        }
      }
    }

    public bool Jumping {
      get {
        return this.legsAnim != null ? this.legsAnim.GetBool(jumpingHash) : false;
      }
      set {
        if(this.legsAnim != null) {
          this.legsAnim.SetBool(jumpingHash, value);
        }
        if(this.torsoAnim != null) {
          this.torsoAnim.SetBool(jumpingHash, value);
        }
      }
    }

    private static int runningHash = Animator.StringToHash("Running");

    public bool Running {
      get {
        return this.legsAnim != null ? this.legsAnim.GetBool(runningHash) : false;
      }
      set {
        if(this.legsAnim != null) {
          this.legsAnim.SetBool(runningHash, value);
        }
        if(this.torsoAnim != null) {
          this.torsoAnim.SetBool(runningHash, value);
        }
      }
    }

    public float Mirror {
      get {
        return this.legsAnim != null ? this.legsAnim.GetFloat(mirrorHash) : 0f;
      }
      set {
        if(this.legsAnim != null) {
          this.legsAnim.SetFloat(mirrorHash, value);
        }
        if(this.torsoAnim != null) {
          this.torsoAnim.SetFloat(mirrorHash, value);
        }
      }
    }

    public float Speed {
      get {
        return this.legsAnim != null ? this.legsAnim.speed : 0f;
      }
      set {
        if(this.legsAnim != null) {
          this.legsAnim.speed = value;
        }
        if(this.torsoAnim != null) {
          this.torsoAnim.speed = value;
        }
      }
    }
#endregion moving

#region aiming
    /// <summary>
    /// Reads weaponSpot without a null check, so it needs weaponSpot assigned.
    /// </summary>
    public Vector2 AimPosition {
      get {
        return this.weaponSpot.position;
      }
    }

    private bool isLowHealth = false;
    /// <summary>
    /// True sets the tint target to 0.5, halfway to dyingColor; false sets it back to fully
    /// healthy.
    /// </summary>
    public bool IsLowHealth {
      get {
        return this.isLowHealth;
      }
      set {
        this.isLowHealth = value;
        this.targetHurtColor = (value ? 0.5f : 1f);
      }
    }

    /// <summary>
    /// True if either Animator's layer 0 is in its melee state: Melee for the legs, TorsoMelee for
    /// the torso.
    /// </summary>
    public bool IsMelee {
      get {
        bool isMelee = false;
        if(this.legsAnim != null) {
          isMelee = this.legsAnim.GetCurrentAnimatorStateInfo(0).shortNameHash == meleeHash;
        }
        if(this.torsoAnim != null) {
          isMelee |= this.torsoAnim.GetCurrentAnimatorStateInfo(0).shortNameHash == torsoMeleeHash;
        }
        return isMelee;
      }
    }

    /// <summary>
    /// Without a torso Animator aiming is always allowed; otherwise only in TorsoIdle or
    /// TorsoWalking, so LateUpdate holds aim, recoil and sprite during every other torso state.
    /// </summary>
    public bool CanTorsoAim {
      get {
        bool canAim = true;
        if(this.torsoAnim != null) {
          int hash = this.torsoAnim.GetCurrentAnimatorStateInfo(0).shortNameHash;
          canAim = (hash == torsoIdleHash) || (hash == torsoWalkingHash);
        }
        return canAim;
      }
    }

    /// <summary>
    /// Jumps both Animators straight to their idle states, cutting off any melee in progress.
    /// </summary>
    public void InterruptMelee() {
      if(this.torsoAnim != null) {
        this.torsoAnim.Play(torsoIdleHash);
      }
      if(this.legsAnim != null) {
        this.legsAnim.Play(legsIdleHash);
      }
    }

    /// <summary>
    /// Sets the tint to full dyingColor; Update then fades it back at 0.02 per frame, so reaching 1
    /// takes 50 frames.
    /// </summary>
    public void HurtBlink() {
      this.hurtColor = 0f;
    }

    /// <summary>
    /// Plays the state only on Animators whose layer 0 contains it, so a hash defined in one
    /// controller is not sent to the other.
    /// </summary>
    public void PlayAnimation(int hash) {
      if(this.torsoAnim != null && this.torsoAnim.HasState(0, hash)) {
        this.torsoAnim.Play(hash);
      }
      if(this.legsAnim != null && this.legsAnim.HasState(0, hash)) {
        this.legsAnim.Play(hash);
      }
    }

    public void SetCustomBool(int hash, bool value) {
      if(this.torsoAnim != null) {
        this.torsoAnim.SetBool(hash, value);
      }
      if(this.legsAnim != null) {
        this.legsAnim.SetBool(hash, value);
      }
    }

    public void SetCustomTrigger(int hash) {
      if(this.torsoAnim != null) {
        this.torsoAnim.SetTrigger(hash);
      }
      if(this.legsAnim != null) {
        this.legsAnim.SetTrigger(hash);
      }
    }

    private static int shootingHash = Animator.StringToHash("Shooting");

    /// <summary>
    /// Example: kickback (-30, -10) has magnitude about 31.6, giving a weapon recoil of 3.16; the
    /// torso gets (30, 0). Both targets are then zeroed, so Update eases them back.
    /// </summary>
    public void Shoot(Vector2 kickback) {
      // Weapon recoil.
      this.weaponKickback.Value = Mathf.Min(4f, kickback.magnitude * 0.1f);

      // Torso recoil. Ensure that the resulting kickback is away from the enemy,
      // since it is currently computed as direction from enemy to us.
      kickback.x = Mathf.Abs(kickback.x);
      kickback.y = Mathf.Max(0f, kickback.y);
      this.torsoKickback.Value = kickback;
      this.torsoKickback.target = Vector3.zero;

      this.weaponKickback.target = 0f;

      // Animation.
      if(this.torsoAnim != null) {
        this.torsoAnim.SetTrigger(shootingHash);
      }
      if(this.legsAnim != null) {
        this.legsAnim.SetTrigger(shootingHash);
      }
    }

    /// <summary>
    /// The torso gets a fixed (30, 0) kick, which LateUpdate shows clamped to a (-1, 0) offset
    /// until the eased value drops below length 1.
    /// </summary>
    public void Melee() {
      if(this.legsAnim != null) {
        this.legsAnim.SetTrigger(meleeHash);
      }
      if(this.torsoAnim != null) {
        // The torso Animator is switched on before its trigger is set.
        this.torsoAnim.enabled = true;
        this.torsoAnim.SetTrigger(meleeHash);
      }

      this.torsoKickback.Value = new Vector3(30f, 0f);
      this.torsoKickback.target = Vector3.zero;
    }

    public void LookAtGlobal(Vector2 aim) {
      // Turns a world point into a direction from weaponSpot, which LookAt expects.
      this.LookAt(aim - (Vector2)this.weaponSpot.position);
    }

    /// <summary>
    /// Vector2.Angle is unsigned, so weaponAngle runs from 0 (up) to 180 (down) whichever side the
    /// aim is on. With 5 variants a level aim gives 90, 5*90/180 = 2.5, so index 2; straight down
    /// gives 5, clamped to 4. Without weaponSpot the previous angle is reused.
    /// </summary>
    public void LookAt(Vector2 aim) {
      if(this.weaponSpot != null) {
        this.weaponAngle = Vector2.Angle(Vector2.up, aim);
      }

      if(this.torsoVariants.Length > 0) {
        this.aimVariant = this.torsoVariants[Mathf.Clamp((int)((float)this.torsoVariants.Length * Mathf.RoundToInt(this.weaponAngle) / 180f), 0, this.torsoVariants.Length - 1)];
      }
    }
#endregion aiming

    /// <summary>
    /// Disabling stops only this component's Update and LateUpdate; the Animators keep running.
    /// </summary>
    private void OnBecameInvisible() {
      this.enabled = false;
    }

    private void OnBecameVisible() {
      this.enabled = true;
    }

    private void Awake() {
      this.torsoKickback = new LazyVector2(Vector2.zero, 100f);
      this.weaponKickback = new LazyFloat(0f, 20f);

      if(this.visualWeaponSpot == null) {
        // With no separate visual spot, LateUpdate rotates weaponSpot itself.
        this.visualWeaponSpot = this.weaponSpot;
      }

      if(this.legsAnim != null) {
        // The legs sprite is taken from the legs Animator's GameObject, so it stays null without
        // that Animator.
        this.legs = this.legsAnim.GetComponent<SpriteRenderer>();
      } else {
        this.legs = null;
      }
      if(this.torso != null && this.legs != null) {
        this.torso.color = this.legs.color = this.healthyColor;
      } else if(this.torso != null) {
        this.torso.color = this.healthyColor;
      } else if(this.legs != null) {
        this.legs.color = this.healthyColor;
      }

      if(this.legsAnim != null) {
        // The shared setters send the same hashes to both controllers, and warnings such as ones
        // for missing parameters are silenced.
        this.legsAnim.logWarnings = false;
      }
      if(this.torsoAnim != null) {
        this.torsoAnim.logWarnings = false;
      }
    }

    private void Update() {
      this.torsoKickback.ProcessLinearFixed();
      this.weaponKickback.ProcessLinearFixed();

      if(this.hurtColor != this.targetHurtColor) {
        // Steps of 0.02 toward the target; on overshoot the sign check snaps to the target. From 1
        // to 0.5 this takes 25 frames.
        float deltaSign = Mathf.Sign(this.targetHurtColor - this.hurtColor);
        this.hurtColor += deltaSign * 0.02f;
        if((deltaSign * (this.targetHurtColor - this.hurtColor)) < 0f) {
          this.hurtColor = this.targetHurtColor;
        }
        if(this.torso != null && this.legs != null) {
          this.torso.color = this.legs.color = Color.Lerp(this.dyingColor, this.healthyColor, this.hurtColor);
        } else if(this.torso != null) {
          this.torso.color = Color.Lerp(this.dyingColor, this.healthyColor, this.hurtColor);
        } else if(this.legs != null) {
          this.legs.color = Color.Lerp(this.dyingColor, this.healthyColor, this.hurtColor);
        }
      }

      // Update this value since y-axis can't be handled in late update.
      if(this.torsoAnim != null) {
        torsoAnim.SetFloat(velocityYHash, this.velocityY);
      }
      if(this.legsAnim != null) {
        legsAnim.SetFloat(velocityYHash, this.velocityY);
      }
    }

    private void LateUpdate() {
      if(this.CanTorsoAim) {
        // Kickback.
        this.visualWeaponSpot.rotation = Quaternion.Euler(0f, 0f, -this.weaponAngle + 90f + (Mathf.Round(this.weaponKickback.Value * 10f) / 20f) * 20f);
        if(this.torso != null) {
          // The torso moves opposite to its recoil vector, never more than 1 unit from its rest
          // position.
          this.torso.transform.localPosition = Vector2.ClampMagnitude(-this.torsoKickback.Value, 1f);
        }
        if(this.weapon != null) {
          // Pulls the weapon back along its local x by the recoil value, up to 4 units.
          this.weapon.localPosition = new Vector2(-this.weaponKickback.Value, 0f);
        }

        // Visual.
        if(this.torso != null && this.aimVariant != null) {
          this.torso.sprite = this.aimVariant;
        }
      }
    }

    public void SetWeaponSpot(Transform weapon) {
      // LateUpdate offsets this transform; null stops the weapon offset.
      this.weapon = weapon;
    }
  }
}
