/*
 * Drives a user report from a toggle: switching it on creates a report and stops camera movement,
 * and the report-done event turns the toggle off and restores movement.
 */
using UnityEngine;
using UnityEngine.UI;

public class CustomUserReportToggle : MonoBehaviour
{
    public UserReportingScript userReportingScript;
    public Toggle toggle;
    private void Start(){
        toggle.onValueChanged.AddListener(OnValueChangedAction);
        userReportingScript.UserReportDone.AddListener(OnUserReportDoneAction);
    }

    public void OnValueChangedAction(bool val) {
        if(val){
            userReportingScript.CreateUserReport();
            CameraManager.instance.ToggleMovement(false);
        }
    }

    public void OnUserReportDoneAction() {
        toggle.isOn = false;
        CameraManager.instance.ToggleMovement(true);
    }
}
