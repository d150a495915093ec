// Stand-in for Unity's UnityEngine.Experimental.Rendering.Universal namespace (Unity's render
// pipeline is not on this machine). src names the namespace in `using` lines and uses nothing
// from it (its Light2D is the one in UnityEngine.Rendering.Universal); PixelPerfectCamera, a
// component of this namespace, stands here without members so that the namespace exists.
namespace UnityEngine.Experimental.Rendering.Universal
{
    public class PixelPerfectCamera : MonoBehaviour
    {
    }
}
