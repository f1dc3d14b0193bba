/*
 * Per-level result record: the player's items, completion, found and total secrets, and kills.
 */
using System;
using Butcher.Game.Actors;

namespace Butcher.Game.Level
{
    [Serializable]
    public class LevelStats
    {
        public ActorItemsDataSet playerItems;
        public bool           completed;
        public int            secrets;
        public int            maxSecrets;
        public int            kills;
    }
}
