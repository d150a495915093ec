/// <summary>
/// Side tab animation on the tutorial screen; None is zero.
/// </summary>
public enum UITutorialScreenSideTabAnimation
{
    None, Opening, Closing
}
