// Stand-in for Unity's UnityEngine.GUIUtility (Unity is not on this machine): systemCopyBuffer is the
// copy-paste text; with no desktop clipboard here it is kept in the program.
namespace UnityEngine
{
    public static class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }
}
