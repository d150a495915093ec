// Stand-in for UserReportingScript of Unity's user reporting package (the package is not on this
// machine), the in-game bug report form that UIManager and CustomUserReportToggle open and close:
// CreateUserReport builds a report locally through the current client and shows the form;
// CancelUserReport drops it. Both end in UserReportDone once the form closes.
using Unity.Cloud.UserReporting;
using Unity.Cloud.UserReporting.Plugin;
using UnityEngine;
using UnityEngine.Events;

public enum UserReportState
{
    None,
    CreatingUserReport,
    ShowingForm,
}

public class UserReportingScript : MonoBehaviour
{
    public UnityEvent UserReportDone = new UnityEvent();

    public UserReportState State { get; private set; }

    /// <summary>The report the form shows, null while no form is open.</summary>
    public UserReport CurrentUserReport { get; private set; }

    public void CreateUserReport()
    {
        if (State != UserReportState.None)
        {
            return;
        }
        if (UnityUserReporting.CurrentClient == null)
        {
            UnityUserReporting.Configure();
        }
        State = UserReportState.CreatingUserReport;
        UnityUserReporting.CurrentClient.CreateUserReport(report =>
        {
            CurrentUserReport = report;
            State = UserReportState.ShowingForm;
        });
    }

    public void CancelUserReport()
    {
        CurrentUserReport = null;
        State = UserReportState.None;
        UserReportDone.Invoke();
    }
}
