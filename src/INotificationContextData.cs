/// <summary>
/// Context data is saved as a string through IStringSerializable.
/// </summary>
public interface INotificationContextData : IStringSerializable
{
    /// <summary>
    /// merge data from param into and return, or create new and merge
    /// </summary>
    INotificationContextData MergeData(INotificationContextData data);
    /// <summary>
    /// Callers check ShouldMerge before MergeData, so two notifications fold into one only when
    /// this returns true.
    /// </summary>
    bool ShouldMerge(INotificationContextData data);
}
