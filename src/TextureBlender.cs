/*
 * Per-pixel colour array operations for building layered textures: filling, brightening, masking,
 * fading, and compositing layers with Porter-Duff weights and a blend function. The blend
 * functions work on RGB and return opaque colours, and the colour mode relies on the HSL
 * conversions.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public static class TextureBlender
{
    public static Color[] GenerateColorTexture(Color c, int length)
    {
        Color[] generated = new Color[length];
        for (int i = 0; i < length; i++)
            generated[i] = new Color(c.r, c.g, c.b, c.a);
        return generated;
    }

    /// <summary>
    /// Scales RGB by s without clamping and keeps alpha; s = 0.5 turns (0.8, 0.4, 0.2) into (0.4,
    /// 0.2, 0.1).
    /// </summary>
    public static Color[] ChangeBrightness(Color[] c, float s)
    {
        Color[] generated = new Color[c.Length];
        for(int i = 0; i < c.Length; i++)
            generated[i] = new Color(c[i].r * s, c[i].g * s, c[i].b * s, c[i].a);
        return generated;
    }
    
    public static Color[] BlendLayers(Color[] destination, Color[] source, PorterDuffModeName compositMode, MixingFunction B)
    {
        Color[] texture = new Color[destination.Length];
        // The loop runs over source, so source must not be longer than destination. Any pixels
        // past the end of source stay default transparent black.
        for(int i = 0; i < source.Length; i++)
        {
            float aB = destination[i].a;
            float aT = source[i].a;
            Color Cb = new Color(destination[i].r, destination[i].g, destination[i].b, 1);
            Color Cs = new Color(source[i].r, source[i].g, source[i].b, 1);
            PorterDuffValues mode = PorterDuffModes.GetMode(compositMode, aB, aT);
            // Where the backdrop is transparent the raw source colour is used; where it is opaque,
            // the blend function's result is used.
            Cs = (1 - aB) * Cs + (aB * B(Cb, Cs));
            // These colours have alpha 1, as do the results of the BlendMode functions, so the
            // output alpha is aT*Fa + aB*Fb. For example, SourceOver with aT 0.5, aB 1 and normal
            // blending gives half source plus half backdrop at alpha 1.
            texture[i] = (aT * mode.Fa) * Cs + (aB * mode.Fb) * Cb;
        }
        return texture;
    }

    public static Color[] MaskOutLayer(Color[] texture, Color[] mask, bool inverse = false)
    {
        Color[] output = new Color[texture.Length];
        for (int i = 0; i < texture.Length; i++)
        {
            // Only alpha changes: it is multiplied by the mask's alpha, or by 1 minus it when
            // inverse is set. mask must be at least as long as texture.
            output[i] = new Color(texture[i].r, texture[i].g, texture[i].b, texture[i].a * (inverse ? 1 - mask[i].a : mask[i].a));
        }
        return output;
    }
    
    public static Color BlendModeNormal(Color bottom, Color top)
    {
        return new Color(top.r, top.g, top.b);
    }

    public static Color BlendModeMultiply(Color bottom, Color top)
    {
        float r = BlendParamMultiply(bottom.r, top.r);
        float g = BlendParamMultiply(bottom.g, top.g);
        float b = BlendParamMultiply(bottom.b, top.b);
        return new Color(r,g,b);
    }

    public static Color BlendModeOverlay(Color bottom, Color top)
    {
        float r = BlendParamOverlay(bottom.r, top.r);
        float g = BlendParamOverlay(bottom.g, top.g);
        float b = BlendParamOverlay(bottom.b, top.b);
        return new Color(r, g, b);
    }

    public static Color BlendModeColor(Color Cb, Color Cs)
    {
        float BH, BS, BL;
        RGBtoHSL(Cb, out BH, out BS, out BL);
        float SH, SS, SL;
        RGBtoHSL(Cs, out SH, out SS, out SL);
        // Keeps the source's hue and saturation and the backdrop's lightness.
        return HSLtoRGB(SH, SS, BL);
    }

    public static void RGBtoHSL(Color c, out float H, out float S, out float L)
    {
        float Cmax = Mathf.Max(c.r, c.g, c.b);
        float Cmin = Mathf.Min(c.r, c.g, c.b);
        float d = Cmax - Cmin;
        H = 0;
        S = 0;
        L = 0;
        if (d == 0)
        {
            H = 0;
        } else if (Cmax == c.r)
        {
            // C#'s % keeps the sign, so H can be negative here and is wrapped below. For example,
            // (1, 0, 0.5) gives -0.5, which becomes -30 degrees and then 330.
            H = (((c.g - c.b) / d) % 6);
        } else if (Cmax == c.g)
        {
            H = (((c.b - c.r) / d) + 2);
        }
        else
        {
            H = (((c.r - c.g) / d) + 4);
        }
        H = Mathf.Round(H * 60);
        if (H < 0)
            H = H + 360;
        L = (Cmax + Cmin) / 2;
        S = d == 0 ? 0 : d / (1 - Mathf.Abs(2 * L - 1));
    }

    public static Color HSLtoRGB(float H, float S, float L)
    {
        float C = (1 - Mathf.Abs(2 * L - 1)) * S;
        float X = C * (1 - Mathf.Abs((H / 60) % 2 - 1));
        float m = L - (C / 2);
        float r = 0, g = 0, b = 0;
        // An H outside 0..360 matches no branch, which leaves r, g and b equal to m, a grey. H
        // 240, S 1, L 0.5 gives C 1, X 0 and m 0, so pure blue.
        if (0 <= H && H < 60)
            (r, g, b) = (C, X, 0);
        else if (60 <= H && H < 120)
            (r, g, b) = (X, C, 0);
        else if (120 <= H && H < 180)
            (r, g, b) = (0, C, X);
        else if (180 <= H && H < 240)
            (r, g, b) = (0, X, C);
        else if (240 <= H && H < 300)
            (r, g, b) = (X, 0, C);
        else if (300 <= H && H < 360)
            (r, g, b) = (C, 0, X);
        r += m;
        g += m;
        b += m;
        return new Color(r, g, b);
    }

    public static Color[] ApplyOpacity(Color[] texture, float a)
    {
        // Changes the given array in place and returns it. All four channels, alpha included, are
        // multiplied by a.
        for (int i = 0; i < texture.Length; i++)
        {
            texture[i] = texture[i] * a;
        }
        return texture;
    }

    public static float BlendParamMultiply(float Cb, float Cs) { return Cb * Cs; }
    public static float BlendParamOverlay(float Cb, float Cs) 
    { 
        // Overlay is hard light with the layers swapped, so the backdrop value decides between
        // multiply and screen.
        return BlendParamHardLight(Cs, Cb);
    }

    public static float BlendParamScreen(float Cb, float Cs) { return Cb + Cs -  (Cb * Cs); }
    public static float BlendParamHardLight(float Cb, float Cs)
    {
        // For example, Cb 0.4 with Cs 0.75 screens 0.4 with 0.5: 0.4 + 0.5 - 0.2 = 0.7.
        if (Cs <= 0.5)
        {
            return BlendParamMultiply(Cb, 2 * Cs);
        }
        else
        {
            return BlendParamScreen(Cb, 2 * Cs - 1);
        }
    }
}
