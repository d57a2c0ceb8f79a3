// Stand-in of the Unity engine: the Debug log, written to the console like the loader's log.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message)
        {
            Write("[Info   : Unity] ", message);
        }

        public static void LogWarning(object message)
        {
            Write("[Warning: Unity] ", message);
        }

        public static void LogError(object message)
        {
            Write("[Error  : Unity] ", message);
        }

        private static void Write(string prefix, object message)
        {
            Console.Out.WriteLine(prefix + (message != null ? message.ToString() : "Null"));
        }
    }
}
