/*
 * Holds a house sigil's motto, four variant indices and three colors as a serializable record.
 * RandomizeDefaultValues fills the indices and colors from factory limits and a preset palette,
 * and the copy constructor duplicates another instance field by field.
 */
using UnityEngine;

[System.Serializable]
public class HouseSigilData 
{
    public string houseMotto;
    public int sigilShapeIndex; 
    public int sigilPatternIndex;
    public int sigilSymbolIndex; 
    public int sigilShadeIndex;
    public Color primaryColor;
    public Color secondaryColor;
    public Color symbolColor;

    /// <summary>
    /// Starts the motto non-null; the indices and colors keep their zero defaults until randomized.
    /// </summary>
    public HouseSigilData()
    {
        houseMotto = "";
    }

    public HouseSigilData(HouseSigilData o)
    {
        // A null source leaves every field at its default instead of throwing.
        if(o != null)
        {
            houseMotto = o.houseMotto;
            sigilShapeIndex = o.sigilShapeIndex;
            sigilPatternIndex= o.sigilPatternIndex;
            sigilSymbolIndex = o.sigilSymbolIndex;
            sigilShadeIndex = o.sigilShadeIndex;
            primaryColor = o.primaryColor;
            secondaryColor = o.secondaryColor;
            symbolColor = o.symbolColor;
        }
    }

    public void RandomizeDefaultValues()
    {
        // Integer Random.Range excludes the maximum, so each index lands in 0 to max-1.
        sigilShapeIndex = Random.Range(0, WorldOrganizationSubFactory.GetMaxSigilShapeVariant()); 
        sigilPatternIndex = Random.Range(0, WorldOrganizationSubFactory.GetMaxSigilPatternVariant());
        sigilSymbolIndex = Random.Range(0, WorldOrganizationSubFactory.GetMaxSigilSymbolVariant()); 
        sigilShadeIndex = Random.Range(0, WorldOrganizationSubFactory.GetMaxSigilShadeVariant());

        System.Collections.Generic.List<Color> colorOptions = Utils.GetColorPickerPresetColors();

        // Each color is drawn on its own, so two or all three can match. An empty palette makes
        // the indexing throw.
        primaryColor = colorOptions[Random.Range(0, colorOptions.Count)];
        secondaryColor = colorOptions[Random.Range(0, colorOptions.Count)];
        symbolColor = colorOptions[Random.Range(0, colorOptions.Count)];
    }
}
