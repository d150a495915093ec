/*
 * A profession choice in the favor request dialogue: SetProfession shows the icon and tooltip and
 * subscribes to the toggle, and switching it on passes the stored profession to
 * ProfessionSelected, which reprices the request.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Scripts.UI
{
    public class UIRequestFamilyWithFavorToggle : MonoBehaviour
    {
        public UIRequestFamilyWithFavor requestScript;
        public Toggle toggle;
        public Image icon;

        public NPCProfessionName profession;
        public UIOnHoverTooltip onHoverTooltip;

        public void SetProfession(NPCProfessionName profession)
        {
            icon.sprite = NPCManager.instance.GetProfessionIcon(profession);
            this.profession = profession;
            toggle.onValueChanged.AddListener(OnToggleValueChanged);
            onHoverTooltip.SetProfessionName(profession);
        }

        /// <summary>
        /// Only switching on reports; a false value from a deselected toggle is ignored.
        /// </summary>
        public void OnToggleValueChanged(bool val)
        {
            if (val)
            {
                requestScript.ProfessionSelected(profession);
            }
        }
    }
}
