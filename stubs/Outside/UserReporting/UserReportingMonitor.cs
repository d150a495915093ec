// Stand-in for UserReportingMonitor of Unity's user reporting package (the package is not on this
// machine), the base of src's FramerateMonitor: Trigger builds a user report through the current
// client and keeps it locally.
using Unity.Cloud.UserReporting.Plugin;
using UnityEngine;

public class UserReportingMonitor : MonoBehaviour
{
    public bool IsEnabled = true;
    /// <summary>Whether the monitor stays on after it has triggered once.</summary>
    public bool IsEnabledAfterTrigger;
    public string MonitorName;
    public string Summary;

    public void Trigger()
    {
        if (!IsEnabled)
        {
            return;
        }
        if (UnityUserReporting.CurrentClient == null)
        {
            UnityUserReporting.Configure();
        }
        IsEnabled = IsEnabledAfterTrigger;
        UnityUserReporting.CurrentClient.CreateUserReport(report =>
        {
            report.Summary = string.IsNullOrEmpty(Summary) ? "Monitor triggered: " + MonitorName : Summary;
            UnityUserReporting.CurrentClient.SendUserReport(report);
        });
    }
}
