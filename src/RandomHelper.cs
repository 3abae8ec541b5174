namespace Plugin.MediaManager.Abstractions
{
    public static class RandomHelper
    {
        public static int GetNext(int minValue, int maxValue) => Random.Shared.Next(minValue, maxValue);

        public static string GetRandom(string[] values) => values[Random.Shared.Next(values.Length)];

        /// <summary>
        /// Picks one of the ids in "a;b;c", skipping empty entries; with a seed, such as the install id,
        /// the same device always gets the same id. Returns empty when there is none.
        /// </summary>
        public static string GetRandomIdFromSemicolonSeparated(string ids, Guid? seed = null)
        {
            var values = (ids ?? string.Empty).Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            if (values.Length == 0)
            {
                return string.Empty;
            }

            return values[seed.HasValue ? (int)((uint)seed.Value.GetHashCode() % (uint)values.Length) : Random.Shared.Next(values.Length)];
        }
    }
}
