/// <summary>
/// Severity of a spending label message: Error, Warning, or Confirm.
/// </summary>
public enum UISpendingLabelMessageType
{
    Error, Warning, Confirm
}
