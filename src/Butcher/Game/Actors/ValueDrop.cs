/*
 * Spawns a clone of the healthPickUp prefab near the actor when the required PlatformerActor
 * raises its "kill" event. No clone is made when the prefab's CanPreRespawn returns false.
 */
namespace Butcher.Game.Actors {
  using Butcher.Game.Level;
  using Butcher.Game.PickUps;
  using UnityEngine;
  using UnityShared.Common;

  [RequireComponent(typeof(PlatformerActor))]
  public class ValueDrop : MonoBehaviour {
    [SerializeField]
    private ValuePickUp healthPickUp;

    [SerializeField]
    private ValuePickUp.ValueAmount amount;

    [SerializeField]
    private Vector2 offset = Vector2.zero;

    private PlatformerActor actor;

    private void Awake() {
      this.actor = GetComponent<PlatformerActor>();
      this.actor.eventObject.On("kill", this.OnKill);
    }

    private void OnKill(Butcher.Core.EventObject sender, object data) {
      // Return if we are not respawnable yet.
      if(this.healthPickUp.CanPreRespawn() == false) {
        return;
      }

      // Add a health pickup.
      ValuePickUp valuePickUp = Utils.Create<ValuePickUp>(this.healthPickUp, LevelManager.Instance.ObjectsContainer);
      // The serialized amount overrides whatever Bonus the prefab carries.
      valuePickUp.Bonus = this.amount;
      // Only x and y follow the actor's sight point plus offset; z keeps the value the clone had
      // right after creation.
      valuePickUp.transform.position = new Vector3(
        this.actor.SightPosition.x + this.offset.x,
        this.actor.SightPosition.y + this.offset.y,
        valuePickUp.transform.position.z);
      valuePickUp.ScheduleDestroy(5f);
    }
  }
}
