/// <summary>
/// Animation phases of a speech bubble: opening, open idle, closing.
/// </summary>
public enum SpeechBubbleAnimState
{
    opening, openIdle, closing
}
