// Stand-in for Unity's UnityEngine.RectTransformUtility (Unity is not on this machine): converts a
// screen point into the local space of a RectTransform.
namespace UnityEngine
{
    public static class RectTransformUtility
    {
        /// <summary>
        /// The point of rect's plane under screenPoint, in rect's local space. cam is the camera of
        /// the canvas; null for a screen-space overlay canvas, whose world units are screen pixels.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            Vector3 world = cam == null
                ? new Vector3(screenPoint.x, screenPoint.y, rect.position.z)
                : cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, 0f));
            Vector3 local = rect.InverseTransformPoint(world);
            localPoint = new Vector2(local.x, local.y);
            return true;
        }
    }
}
