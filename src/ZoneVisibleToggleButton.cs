/*
 * Reacts to the zone visibility toggle. It switches the overlay tilemap and both zone tilemaps to
 * match the toggle's value, then passes the new value to PlayerManager. The listener is attached
 * in Start.
 */
using UnityEngine;
using UnityEngine.UI;

public class ZoneVisibleToggleButton : MonoBehaviour
{
    public Toggle zoneVisibleToggle;

    void Start()
    {
        zoneVisibleToggle.onValueChanged.AddListener(OnValueChanged);
    }
    void OnValueChanged(bool value)
    {
        BuildManager.instance.ToggleOverlayTilemap(value);
        BuildManager.instance.zonesTilemap.gameObject.SetActive(value);
        BuildManager.instance.zonesBorderTilemap.gameObject.SetActive(value);

        // When zones are hidden during a tutorial glow sequence that includes ZoneVisibility, the
        // zone visibility glow is switched off, unless the BuildObject glow is currently active.
        if (!value)
        {
            GlowSequenceID currentGlowSequence = TutorialSequenceManager.instance.GetActiveGlowSequence();
            if (currentGlowSequence != GlowSequenceID.Undefined && TutorialSequenceManager.instance.DoesSequenceContainElement(currentGlowSequence, GlowElementID.ZoneVisibility) && !TutorialSequenceManager.instance.IsGlowElementActive(GlowElementID.BuildObject))
            {
                TutorialSequenceManager.instance.SetGlowElement(GlowElementID.ZoneVisibility, currentGlowSequence, false);
            }
        }

		PlayerManager.instance.OnZoneToggleValueChanged(value);
    }

}
