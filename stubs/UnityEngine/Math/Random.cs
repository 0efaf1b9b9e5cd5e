// Stand-in for Unity (Random), written for this project from its callers.
namespace UnityEngine
{
    public static partial class Random
    {
        static readonly System.Random rng = new System.Random(12345);

        public static float value => (float)rng.NextDouble();
        public static float Range(float min, float max) => min + (max - min) * (float)rng.NextDouble();
        public static int Range(int min, int max) => max <= min ? min : rng.Next(min, max);
    }
}
