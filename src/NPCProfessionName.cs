/*
 * Profession identifiers with fixed explicit numbers from 0 to 43, plus a five-level
 * NPCProfessionTier enum.
 */
using UnityEngine;

public enum NPCProfessionName
{    	
	/// <summary>
	/// Entries carrying the NOT READY YET tooltip are marked this way, while unmarked entries have
	/// no tooltip.
	/// </summary>
	[Tooltip("NOT READY YET")]Undefined = 0,
	[Tooltip("NOT READY YET")]Alchemy = 1,
    [Tooltip("NOT READY YET")]Art = 2,
    /// <summary>
    /// Every value is set explicitly, so reordering or removing lines leaves the other numbers
    /// unchanged, and a new entry needs an unused number such as 44.
    /// </summary>
    Baking = 3,
    Beekeeping = 4,
    Blacksmithing = 5,
    Bowmaking = 6,
    Brewing = 7,
    Butchering = 8,
    Carpenting = 9,
    [Tooltip("NOT READY YET")]Executioning = 10,
    Farming = 11,
    [Tooltip("NOT READY YET")]Trading = 12,
    Fishing = 13,
    [Tooltip("NOT READY YET")]Foraging = 14,
    /// <summary>
    /// OBSOLETE (15) and OBSOLETE2 (23) still hold their numbers, so those numbers stay taken and
    /// later entries keep theirs.
    /// </summary>
    [Tooltip("NOT READY YET")]OBSOLETE = 15,
    [Tooltip("NOT READY YET")]Glassmaking = 16,
    [Tooltip("NOT READY YET")]Graveyardkeeping = 17,
    [Tooltip("NOT READY YET")]Herbalism = 18,
    HorseTraining = 19,
    [Tooltip("NOT READY YET")]Inscription = 20,
    Jewelcrafting = 21,
    [Tooltip("NOT READY YET")]Law = 22,
    OBSOLETE2 = 23,
    Leatherworking = 24,
    [Tooltip("NOT READY YET")]Librarianship = 25,
    [Tooltip("NOT READY YET")]Masoning = 26,
    Milling = 27,
    Mining = 28,
    [Tooltip("NOT READY YET")]Nursing = 29,
    [Tooltip("NOT READY YET")]Officership = 30,
    Papermaking = 31,
    [Tooltip("NOT READY YET")]Politics = 32,
    [Tooltip("NOT READY YET")]Ropemaking = 33,
    Acting = 34,
    Smelting = 35,
    Tailoring = 36,
    Tanning = 37,
    [Tooltip("NOT READY YET")]Teology = 38,
    Winemaking = 39,
    Hunting = 40,
    Coinmaking = 41,
    [Tooltip("NOT READY YET")]Accounting = 42,
    [Tooltip("NOT READY YET")]Architecture = 43,

}


/// <summary>
/// Implicit values run from Basic = 0 to Luxury = 4.
/// </summary>
public enum NPCProfessionTier
{
    Basic, Manufacturing, SkilledLabor, Crafting, Luxury
}
