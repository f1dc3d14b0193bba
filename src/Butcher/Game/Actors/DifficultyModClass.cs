namespace Butcher.Game.Actors {
    /// <summary>
    /// Whether the difficulty scales the damage an actor takes (ENEMY, the default of PlatformerActor) or not (NONE).
    /// </summary>
    public enum DifficultyModClass {
        NONE = 0,
        ENEMY = 1
    }
}
