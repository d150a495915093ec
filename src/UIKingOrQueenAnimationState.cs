/// <summary>
/// The ruler the display shows: King, Queen or Nobody.
/// </summary>
public enum UIKingOrQueenAnimationState 
{
    King, Queen, Nobody
}
