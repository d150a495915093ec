/// <summary>
/// UITab bears the touch of animation it self
/// </summary>
public interface IUITab
{
    void Init();
    void Refresh();
    /// <summary>
    /// Returns whether the switch to toTabItem may proceed.
    /// </summary>
    bool OnTabSwitch(IUITabItem toTabItem);
    /// <summary>
    /// Returns whether the tab may close.
    /// </summary>
    bool OnTabClose();
    void Open();
}
