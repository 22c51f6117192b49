// Stands in for UnityEngine.Random: random numbers in a range.
namespace UnityEngine
{
    public static class Random
    {
        // The maximum is never returned; an empty range gives the minimum.
        public static int Range(int minInclusive, int maxExclusive)
        {
            return maxExclusive > minInclusive ? System.Random.Shared.Next(minInclusive, maxExclusive) : minInclusive;
        }

        // Both ends can be returned: t is one of 2^24 + 1 evenly spaced points from 0 to 1.
        public static float Range(float minInclusive, float maxInclusive)
        {
            float t = System.Random.Shared.Next(0, 16777217) / 16777216f;
            return minInclusive + t * (maxInclusive - minInclusive);
        }
    }
}
