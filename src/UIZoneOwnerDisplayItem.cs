/*
 * Shows who owns a zone: the portrait of the owning organization's head, the clergy icon when that
 * organization has no head, or the no-owner image tinted red.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIZoneOwnerDisplayItem : MonoBehaviour
{
    public Sprite noOwnerImage;
    public Image ownerPreview;
    public WorldNPC zoneOwner;
    public Zone zone;
    
    public void SetZone(Zone zone)
    {
        this.zone = zone;
        if (zone.IsOwned())
        {
            zoneOwner = zone.GetZoneOwner().GetHeadOfOrganization();
            
            if (zoneOwner != null)
            {
                ownerPreview.sprite = zoneOwner.baseNPC.GetPreviewSprite();   
            }
            else
            {
                ownerPreview.sprite = ClergyManager.instance.GetClergyIcon();
            }
            // Resetting to white removes any red tint left over from an earlier unowned zone.
            ownerPreview.color = Color.white;
        }
        else
        {
            // zoneOwner is left unchanged for an unowned zone.
            ownerPreview.sprite = noOwnerImage;
            ownerPreview.color = Color.red;
        }
    }
}
