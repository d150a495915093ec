/// <summary>
/// Priority setting for teenagers: None at zero, Prioritize, or Block.
/// </summary>
public enum TeenagerPriority 
{ 
    None, Prioritize, Block
}
