// Stand-in for Unity's UnityEngine.Rendering.Universal.Light2D (Unity's render pipeline is not on
// this machine): a 2D light that keeps its colour and intensity; nothing is lit.
namespace UnityEngine.Rendering.Universal
{
    public class Light2D : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;

        public float intensity { get; set; } = 1f;
    }
}
