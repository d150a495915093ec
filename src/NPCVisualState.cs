public enum NPCVisualState
{
    /// <summary>
    /// States remove more clothing as the value rises.
    /// </summary>
    Full,   //includes headgear
    NoHeadGear, //blond hair sets to standard and no sideburns
    Naked, //no head gear or tunic. Arms are dark rectangles.
}
