// Stand-in for Unity's UnityEngine.UI.RawImage (Unity is not on this machine): shows a Texture;
// nothing is drawn, the texture is kept.
namespace UnityEngine.UI
{
    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }
}
