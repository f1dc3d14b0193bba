/*
 * When the actor is killed, drops a pickup of its weapon's ammo type at its sight position, which
 * destroys itself after five seconds. No pickup is dropped when the actor has no weapon, or when
 * AmmoPickUp.CanPreRespawn refuses that ammo type.
 */
using Butcher.Game.Level;
using UnityEngine;
using UnityShared.Common;

namespace Butcher.Game.Actors
{
  [RequireComponent(typeof(PlatformerActor))]
  public class AmmoDrop : MonoBehaviour
  {
    [SerializeField]
    private PickUps.AmmoPickUp ammoPickUp;

    private PlatformerActor actor;

    private void Awake()
    {
      actor = GetComponent<PlatformerActor>();
      // Subscribed in Awake so that the handler is in place before any kill event.
      actor.eventObject.On("kill", OnKill);
    }

    private void OnKill(Core.EventObject sender, object data)
    {
      if (actor != null && actor.weapon != null)
      {
        if (!PickUps.AmmoPickUp.CanPreRespawn(actor.weapon.ammoType))
        {
          // Don't display imminent respawn pickups.
          return;
        }
        var ammo = Utils.Create(
          ammoPickUp,
          LevelManager.Instance.ObjectsContainer);
        ammo.Ammo = actor.weapon.ammoType;
        // Takes x and y from the dead actor but keeps the prefab's own z.
        ammo.transform.position = new Vector3(actor.SightPosition.x, actor.SightPosition.y, ammo.transform.position.z);
        ammo.ScheduleDestroy(5.0f);
      }
    }
  }
}
