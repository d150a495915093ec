// Stand-in for Unity's UnityEngine.Camera (Unity is not on this machine): an orthographic camera
// (the game is 2D) looking along its transform's forward axis. Screen and world points convert
// through its position, rotation and orthographicSize (half the view's height in world units),
// over the pixel size of its target texture or of the screen. Nothing is drawn.
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        /// <summary>Every camera made, in the order made; Unity too keeps its cameras in a list,
        /// so that Camera.main does not search every object of the scene.</summary>
        static readonly System.Collections.Generic.List<Camera> cameras = new System.Collections.Generic.List<Camera>();

        public Camera() => cameras.Add(this);

        /// <summary>The first enabled camera whose GameObject is active and tagged MainCamera, as in Unity.</summary>
        public static Camera main
        {
            get
            {
                cameras.RemoveAll(c => !IsAlive(c));
                return cameras.FirstOrDefault(c => c.enabled && c.gameObject != null && c.gameObject.activeInHierarchy && c.gameObject.tag == "MainCamera");
            }
        }

        public float orthographicSize { get; set; } = 5f;

        public float nearClipPlane { get; set; } = 0.3f;

        public float farClipPlane { get; set; } = 1000f;

        /// <summary>Where the camera renders to; null renders to the screen.</summary>
        public RenderTexture targetTexture { get; set; }

        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;

        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;

        public float aspect => pixelHeight == 0 ? 0f : (float)pixelWidth / pixelHeight;

        /// <summary>Screen pixels (z = distance in front of the camera) to a world point.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float unitsPerPixel = 2f * orthographicSize / pixelHeight;
            Vector3 local = new Vector3((position.x - pixelWidth / 2f) * unitsPerPixel, (position.y - pixelHeight / 2f) * unitsPerPixel, position.z);
            return transform.position + transform.rotation * local;
        }

        /// <summary>A world point to screen pixels, z being its distance in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float pixelsPerUnit = pixelHeight / (2f * orthographicSize);
            return new Vector3(local.x * pixelsPerUnit + pixelWidth / 2f, local.y * pixelsPerUnit + pixelHeight / 2f, local.z);
        }

        /// <summary>Screen pixels to the viewport, (0, 0) at the bottom left and (1, 1) at the top right.</summary>
        public Vector3 ScreenToViewportPoint(Vector3 position) => new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z);

        /// <summary>
        /// Renders the camera's view into its target texture. With no renderer here the frame has
        /// nothing drawn in it: the target is cleared to transparent black.
        /// </summary>
        public void Render()
        {
            if (targetTexture != null)
                System.Array.Clear(targetTexture.pixels, 0, targetTexture.pixels.Length);
        }
    }
}
