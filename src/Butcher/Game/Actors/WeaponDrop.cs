/*
 * When the required PlatformerActor raises "kill" while holding a weapon, drops a WeaponPickUp
 * clone named after that weapon at the actor's sight position. An unarmed actor drops nothing.
 */
namespace Butcher.Game.Actors {
  using Butcher.Game.Level;
  using Butcher.Game.PickUps;
  using UnityEngine;
  using UnityShared.Common;

  [RequireComponent(typeof(PlatformerActor))]
  public class WeaponDrop : MonoBehaviour {
    [SerializeField]
    private WeaponPickUp weaponPickUp;

    private PlatformerActor actor;

    private void Awake() {
      this.actor = GetComponent<PlatformerActor>();
      this.actor.eventObject.On("kill", this.OnKill);
    }

    private void OnKill(Butcher.Core.EventObject sender, object data) {
      if(this.actor != null && this.actor.weapon != null) {
        WeaponPickUp weaponDrop = Utils.Create<WeaponPickUp>(this.weaponPickUp, LevelManager.Instance.ObjectsContainer);
        weaponDrop.Weapon = this.actor.weapon.weaponName;
        // -1 is passed as the ammo override; what that value means is decided inside WeaponPickUp.
        weaponDrop.OverrideAmmoBonus = -1;
        weaponDrop.transform.position = new Vector3(
          this.actor.SightPosition.x,
          this.actor.SightPosition.y,
          weaponDrop.transform.position.z);
        // Like ValueDrop, the clone keeps its own z and is scheduled for destruction after 5
        // seconds.
        weaponDrop.ScheduleDestroy(5f);
      }
    }
  }
}
