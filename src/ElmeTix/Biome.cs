namespace ElmeTix
{
    // Recipe-card pages. Values are in the required page order:
    // all, meadows, black forest, swamp, ocean, mountains, plains, mistlands,
    // ashlands, deep north, other.
    internal enum Biome
    {
        All,
        Meadows,
        BlackForest,
        Swamp,
        Ocean,
        Mountains,
        Plains,
        Mistlands,
        Ashlands,
        DeepNorth,
        /// <summary>
        /// Other is 10, the largest value, so it sorts after every biome.
        /// </summary>
        Other
    }
}
