/// <summary>
/// Tab animation kinds: opening at zero, then closing and swapping.
/// </summary>
public enum UITabsAnimation 
{
    opening, closing, swapping
}
