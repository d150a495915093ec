using UnityEngine;

/// <summary>
/// The game's log: every message goes to the Unity console through Debug.
/// </summary>
public static class Logger
{
    public static void LogAll(object message)
    {
        Debug.Log(message);
    }

    public static void LogAllWarning(object message)
    {
        Debug.LogWarning(message);
    }

    public static void LogAllError(object message)
    {
        Debug.LogError(message);
    }

    public static void LogError(object message)
    {
        Debug.LogError(message);
    }

    /// <summary>
    /// Information the player should be able to read back (why a merchant left, ...).
    /// </summary>
    public static void LogUIImportantInfo(object message)
    {
        Debug.Log(message);
    }
}
