/// <summary>
/// Vandalism preference levels: Ignored at zero, then Normal and Preferred.
/// </summary>
public enum VandalismType 
{ 
    Ignored, Normal, Preferred
}
