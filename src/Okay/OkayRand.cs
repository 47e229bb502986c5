namespace Okay
{
    /// <summary>
    /// Small xorshift generator held by value, so a job carries its own state.
    /// </summary>
    public struct OkayRand
    {
        public uint seed;

        /// <summary>Returns min &lt;= n &lt; maxExclusive.</summary>
        public int Next(int min, int maxExclusive)
        {
            if (seed == 0)
                seed = 0x9E3779B9u;
            seed ^= seed << 13;
            seed ^= seed >> 17;
            seed ^= seed << 5;
            return min + (int)(seed % (uint)(maxExclusive - min));
        }
    }
}
