// Stand-in for Unity's UnityEngine.Assertions.Assert (Unity is not on this machine). As in a Unity player
// (Assert.raiseExceptions false), a failed assertion is logged as an error and the caller goes on.
namespace UnityEngine.Assertions
{
    public static class Assert
    {
        /// <summary>Fails for null, and for a destroyed UnityEngine.Object.</summary>
        public static void IsNotNull<T>(T value) where T : class
        {
            if (value == null || (value is Object engineObject && engineObject == null))
                Debug.LogError("Assertion failed. Value was Null");
        }
    }
}
