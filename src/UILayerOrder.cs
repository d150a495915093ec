/// <summary>
/// UI layers in declaration order, from Zone at zero to OverMenuDialogues at five.
/// </summary>
public enum UILayerOrder
{
    Zone, ZoneBorder, ZoneIcon, ContextMenu, ContentUI,
    OverMenuDialogues
}
