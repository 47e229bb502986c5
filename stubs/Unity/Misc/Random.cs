// Stand-in for UnityEngine.Random (Unity is not on this machine): a seedable System.Random inside.
namespace UnityEngine
{
    public static class Random
    {
        static System.Random s_rng = new System.Random(0);

        public static void InitState(int seed) => s_rng = new System.Random(seed);

        public static float value => (float)s_rng.NextDouble();

        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        // max is exclusive; with max < min the result lies in (max, min], as Unity.
        public static int Range(int minInclusive, int maxExclusive) =>
            minInclusive < maxExclusive ? s_rng.Next(minInclusive, maxExclusive)
            : minInclusive - s_rng.Next(minInclusive - maxExclusive);

        // Uniform over rotations (Shoemake's method).
        public static Quaternion rotation
        {
            get
            {
                float u = value, a = 2f * Mathf.PI * value, b = 2f * Mathf.PI * value;
                float s = Mathf.Sqrt(1f - u), t = Mathf.Sqrt(u);
                return new Quaternion(s * Mathf.Sin(a), s * Mathf.Cos(a), t * Mathf.Sin(b), t * Mathf.Cos(b));
            }
        }
    }
}
