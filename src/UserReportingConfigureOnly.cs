using Unity.Cloud.UserReporting.Plugin;
using UnityEngine;

/// <summary>
/// This is just to ensure that UnityUserReporting.Configure() is called at least once.
/// </summary>
public class UserReportingConfigureOnly : MonoBehaviour
{
    private void Start()
    {
        // An existing client is left as it is, so its configuration is not replaced.
        if (UnityUserReporting.CurrentClient == null)
        {
            UnityUserReporting.Configure();
        }
    }
}
