/*
 * Turns a noble's hosting visit into one impact value within NPCManager's minMaxNobleHostingImpact
 * range. Ending early always gives the minimum (x). Otherwise each of the five problem flags
 * counts one, and every problem lowers the result by a third of the range. For example, no
 * problems gives y, one gives x + range × 2/3, and three or more clamp to 0 and give x.
 */
using UnityEngine;

public class HostingImpactFlags
{
    public bool badBed;

    public bool badMeal;

    public bool badTemperature;

    public bool uglyVilla;

    public bool noBishopOrChapel;

    public bool endedEarly;

    public float CalculateChange()
    {
        if(endedEarly)
        {
            return NPCManager.instance.npcData.minMaxNobleHostingImpact.x;
        }

        float range = NPCManager.instance.npcData.minMaxNobleHostingImpact.y - NPCManager.instance.npcData.minMaxNobleHostingImpact.x;

        int problemCounter = 0;

        if (badBed)
        {
            problemCounter += 1;
        }

        if (badMeal)
        {
            problemCounter += 1;
        }

        if (badTemperature)
        {
            problemCounter += 1;
        }

        if (uglyVilla)
        {
            problemCounter += 1;
        }

        if (noBishopOrChapel)
        {
            problemCounter += 1;
        }

        float normalizedPercentage = Mathf.Clamp01(1f - (problemCounter / 3f));
        return (NPCManager.instance.npcData.minMaxNobleHostingImpact.x) + (range * normalizedPercentage);
    }
}
