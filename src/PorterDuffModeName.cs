/// <summary>
/// Porter-Duff compositing operators: source over, destination atop and source atop.
/// </summary>
public enum PorterDuffModeName
{
    SourceOver,
    DestinationAtop,
    SourceAtop
}
