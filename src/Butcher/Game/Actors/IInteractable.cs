namespace Butcher.Game.Actors {
    /// <summary>
    /// Something an actor can use with its interact key (a switch, a vehicle).
    /// It announces itself with SendMessage("EnterInteractiveObject"/"ExitInteractiveObject", this).
    /// </summary>
    public interface IInteractable {
        bool CanInteract();

        void Interact(PlatformerActor user);
    }
}
