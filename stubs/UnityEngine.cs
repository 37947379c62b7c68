// Stand-in for the game engine's UnityEngine.Debug; the game engine is not rebuilt.
namespace UnityEngine
{
    public static class Debug {
#if DEBUG
        public static readonly bool isDebugBuild = true;
#else
        public static readonly bool isDebugBuild = false;
#endif

        public static void Log(object message) {
            System.Console.WriteLine(message);
        }
    }
}
