/// <summary>
/// Overlay layers; LoadingSplashscreen starts at one, so ContentUI is two.
/// </summary>
public enum UIOverlayLayerOrder
{
    LoadingSplashscreen = 1,
    ContentUI
}
