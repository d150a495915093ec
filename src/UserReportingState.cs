/// <summary>
/// Stages of the user report flow, from Idle through creating, showing and submitting.
/// </summary>
public enum UserReportingState
{
    Idle, CreatingUserReport, ShowingForm, SubmittingForm
}
