namespace Butcher.Game {
    /// <summary>
    /// The way an actor faces: the sign of its x scale.
    /// </summary>
    public enum CharacterDirection {
        LEFT = -1,
        RIGHT = 1
    }
}
