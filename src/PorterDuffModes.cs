/*
 * Supplies the Porter-Duff weights Fa and Fb, computed from the two alphas, that BlendLayers
 * applies to the source (top) and destination (bottom) colours.
 */
using UnityEngine;

public struct PorterDuffValues
{
    public float Fa;
    public float Fb;
    
    public PorterDuffValues(float Fa, float Fb)
    {
        this.Fa = Fa;
        this.Fb = Fb;
    }
}

public static class PorterDuffModes
{
    public static PorterDuffValues GetMode(PorterDuffModeName mode, float aB, float aT)
    {
        switch (mode)
        {
            case PorterDuffModeName.SourceAtop:
                return new PorterDuffValues(aB, 1 - aT);
            case PorterDuffModeName.DestinationAtop:
                return new PorterDuffValues(1 - aB, aT);
            case PorterDuffModeName.SourceOver:
                return new PorterDuffValues(1, 1 - aT);
            default:
                // Unlisted modes set both weights to 0, so BlendLayers outputs transparent black.
                return new PorterDuffValues();
        }
    }
}
