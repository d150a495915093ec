/*
 * Fills one relationship row from the partner NPC's view of the main NPC: sprite, name, score,
 * interest and rolled flags, engagement, dates and preferences.
 */
using System.Globalization;
using TMPro; using UnityEngine;
using UnityEngine.UI;

public class UIRelationshipItemDetail : MonoBehaviour
{
    public Image npcPreview;
    public TMP_Text npcName;
    public TMP_Text relationshipValue;
    public TMP_Text specialInterestAtoB;
    public TMP_Text specialInterestBtoA;
    public TMP_Text specialInterestAtoBR;
    public TMP_Text specialInterestBtoAR;
    public TMP_Text engaged;
    public TMP_Text performedDate;
    public TMP_Text lastInteraction;
    public TMP_Text likesText;

    public void Set(BaseNPC mainNPC, BaseNPC partnerNPC)
    {
        npcPreview.sprite = partnerNPC.GetPreviewSprite();
        npcName.text = partnerNPC.GetFullName();

        // Reads the partner's relationship toward the main NPC. The dictionary indexer throws if
        // the partner has no entry for the main NPC.
        PersonalRelationship relationship = partnerNPC.personalRelationships.GetDictionary()[mainNPC];
        // Uses the en-US culture with two decimals, so 0.5 always shows as "0.50" whatever the
        // system locale.
        relationshipValue.text = relationship.GetRelationshipValue().ToString("F2", CultureInfo.CreateSpecificCulture("en-US"));
        specialInterestAtoB.text = "Likes: " + (relationship.specialInterestAtoB ? "Y |" : "N |");
        specialInterestBtoA.text = "Is liked: " + (relationship.specialInterestBtoA ? "Y |" : "N |");
        specialInterestAtoBR.text = "Rolled: " + (relationship.specialInterestAtoBRolled ? "Y |" : "N |");
        specialInterestBtoAR.text = "Rolled: " + (relationship.specialInterestBtoARolled ? "Y |" : "N |");
        // Shows Y only when the partner has a world NPC whose current partner is the main NPC's
        // world NPC.
        engaged.text = "Engaged: " + (partnerNPC.HasWorldNPC() && partnerNPC.worldNPC.GetPartner() == mainNPC.worldNPC ? "Y |" : "N |");
        performedDate.text = "Dated: " + WorldTime.PrintFullTime(relationship.GetLastPerformedDate());
        lastInteraction.text = "Last met: " + WorldTime.PrintFullTime(relationship.GetLastPerformedInteraction());
        likesText.text = "Likes: " + (partnerNPC.likeFemale && partnerNPC.likeMale ? "Both" : partnerNPC.likeFemale ? "Female" : partnerNPC.likeMale ? "Male" : "None");
    }
}
