/*
 * Shows a partner NPC's preview sprite, first name and last name in three UI elements.
 */
using UnityEngine;

public class UIPartnerPreview : MonoBehaviour {
    public UnityEngine.UI.Image partnerPreview;
    public TMPro.TMP_Text partnerName, partnerSurname;
    
    public void SetPartner(BaseNPC npc) {
        partnerPreview.sprite = npc.GetPreviewSprite();
        partnerName.text = npc.firstName;
        partnerSurname.text = npc.GetLastName();
    }
}
