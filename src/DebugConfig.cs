/**
 * For setting debug options.
 * Debug variables are used for enabling or disabling debug features.
 * These variables can help to quickly enable/disable functionality for debugging and are excluded in release builds.
 */
public static class DebugConfig
{
    /// <summary>
    /// Each flag is read directly as a public static field, so a change applies to every later
    /// reader without any notification.
    /// </summary>
    public static bool DEBUG_ON = true;
    public static bool NO_RESOURCE_COST = false;
}
