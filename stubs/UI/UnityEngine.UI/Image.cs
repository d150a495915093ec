// Stand-in for Unity's UnityEngine.UI.Image (Unity is not on this machine): shows a Sprite; nothing
// is drawn, the sprite and the fill amount are kept.
namespace UnityEngine.UI
{
    public class Image : MaskableGraphic
    {
        float m_FillAmount = 1f;

        public Sprite sprite { get; set; }

        /// <summary>How much of the image is shown, clamped to [0, 1].</summary>
        public float fillAmount
        {
            get => m_FillAmount;
            set => m_FillAmount = value < 0f ? 0f : value > 1f ? 1f : value;
        }
    }
}
