// Stand-in for Unity's UnityEngine.Debug (Unity is not on this machine): messages go to the console,
// Log to standard output, warnings, errors, failed asserts and exceptions to standard error.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        static readonly object consoleLock = new object();

        static void Write(string kind, object message, Object context)
        {
            string text = message == null ? "Null" : message.ToString();
            if (!ReferenceEquals(context, null))
                text += " (" + context.name + ")";
            lock (consoleLock)
            {
                if (kind == null)
                    Console.Out.WriteLine(text);
                else
                    Console.Error.WriteLine(kind + ": " + text);
            }
        }

        public static void Log(object message) => Write(null, message, null);

        public static void LogWarning(object message) => Write("Warning", message, null);

        public static void LogError(object message) => Write("Error", message, null);

        public static void LogError(object message, Object context) => Write("Error", message, context);

        public static void LogException(Exception exception) => Write("Exception", exception, null);

        public static void Assert(bool condition, object message)
        {
            if (!condition)
                Write("Assertion failed", message, null);
        }
    }
}
