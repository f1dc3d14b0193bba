namespace Butcher.Core {
    /// <summary>
    /// Constants of the game world.
    /// </summary>
    public static class Const {
        /// <summary>One pixel in world units (a level tile is 8 pixels, LevelLayer.tileSize; the camera counts pixels).</summary>
        public const float unit = 1f;
    }
}
