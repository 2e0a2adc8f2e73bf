// Stand-in for the engine (UnityEngine): the component base class and a real random float.
namespace UnityEngine
{
    public class MonoBehaviour { }

    public static class Random
    {
        public static float value => (float)System.Random.Shared.NextDouble();
    }
}
