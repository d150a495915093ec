/// <summary>
/// Regiment types from Milita to Crossbowmen, with Undefined = 0 as the default.
/// </summary>
public enum RegimentTypeName
{    
    Undefined, Milita, ArmouredMilita, Swordsmen, Spearmen, Infantry, MenAtArms, Knights, Longbowmen, Archers, Crossbowmen,
}
