// Stand-in for Unity's legacy UnityEngine.UI.Text (Unity is not on this machine): nothing is drawn,
// the string is kept.
namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        string m_Text = "";

        public virtual string text
        {
            get => m_Text;
            set => m_Text = value ?? "";
        }
    }
}
