// Stand-in for the engine's UnityEngine.CoreModule: only the types the bridges name, keeping what
// they are given. The engine itself is a host these machines lack.
namespace UnityEngine
{
    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public struct LayerMask
    {
        public int value;
    }
}

namespace UnityEngine.Events
{
    public class UnityEvent
    {
    }
}
