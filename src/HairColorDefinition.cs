/*
 * Holds reference hair colours: a base colour and a multiply colour for each of young men, old
 * men, young women and old women. It is data only.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "HairColorDefinition", menuName = "Agents/HairColorDefinition")]
public class HairColorDefinition : ScriptableObject
{
    //Reference colors
    public Color youngMenColor;
    public Color oldMenColor;
    public Color youngWomenColor;
    public Color oldWomenColor;
    public Color youngMenColorMultiply;
    public Color oldMenColorMultiply;
    public Color youngWomenColorMultiply;
    public Color oldWomenColorMultiply;
}
