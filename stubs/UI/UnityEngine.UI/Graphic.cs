// Stand-in for Unity's UnityEngine.UI.Graphic and MaskableGraphic (Unity is not on this machine): the
// base of the UI elements that are drawn. Nothing is drawn here; the colour, material and the alpha
// of the CanvasRenderer are kept as state.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        Color m_Color = Color.white;
        Material m_Material;

        public virtual Color color
        {
            get => m_Color;
            set => m_Color = value;
        }

        public virtual Material material
        {
            get => m_Material;
            set => m_Material = value;
        }

        /// <summary>The RectTransform of the element; a UI element always has one, so it is added if missing.</summary>
        public RectTransform rectTransform
        {
            get
            {
                if (transform is RectTransform rect)
                    return rect;
                return gameObject.AddComponent<RectTransform>();
            }
        }

        public CanvasRenderer canvasRenderer
        {
            get
            {
                CanvasRenderer renderer = GetComponent<CanvasRenderer>();
                return renderer != null ? renderer : gameObject.AddComponent<CanvasRenderer>();
            }
        }

        /// <summary>
        /// Fades the alpha of the CanvasRenderer (not color) to alpha. No frames are drawn here, so
        /// the fade ends at once.
        /// </summary>
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            canvasRenderer.SetAlpha(alpha);
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }
}
