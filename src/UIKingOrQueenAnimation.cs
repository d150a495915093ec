/// <summary>
/// Transitions into the queen, king or nobody display; None is zero.
/// </summary>
public enum UIKingOrQueenAnimation 
{ 
    None, IntoQueen, IntoKing, IntoNobody
}
