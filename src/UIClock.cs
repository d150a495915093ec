/*
 * Runs the clock widget: six speed toggles, an hour hand, a year hand, a sliding day panel and a
 * night-speed control shown during night sleep time. Awake wires each toggle to
 * OnToggleSpeedChanged with its level, 0 to 5. ToggleSpeed switches a toggle on from code, which
 * goes through that same handler. Start subscribes OnMinuteTick to GameManager's minute tick and
 * records the positions the sliding parts move between. Init calls the tick handler once to place
 * the hands at the current time, and Update eases both sliding parts toward where the time of day
 * puts them.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System;

public class UIClock : MonoBehaviour {

    public RectTransform largeArrow;
    public RectTransform smallArrow;
    public RectTransform clockDay;
    public RectTransform nightSpeedTransform;

    public Toggle speedS;
    public Toggle speedI;
    public Toggle speedII;
    public Toggle speedIII;
    public Toggle speedIV;
    public Toggle speedNight;

    float dayTargetY;
    float nightTargetY;
    float animationLength = 2f;

    float nightSpeedDiff = 20f;
    float nightSpeedHiddenY;
    float nightSpeedShownY;

    public void Awake() {
        // OnToggleSpeedChanged ignores a toggle turning off, so only a toggle being switched on
        // sets the game speed level.
        speedS.onValueChanged.AddListener((bool val) => { OnToggleSpeedChanged(0, speedS.isOn); });
        speedI.onValueChanged.AddListener((bool val) => { OnToggleSpeedChanged(1, speedI.isOn); });
        speedII.onValueChanged.AddListener((bool val) => { OnToggleSpeedChanged(2, speedII.isOn); });
        speedIII.onValueChanged.AddListener((bool val) => { OnToggleSpeedChanged(3, speedIII.isOn); });
        speedIV.onValueChanged.AddListener((bool val) => { OnToggleSpeedChanged(4, speedIV.isOn); });
        speedNight.onValueChanged.AddListener((bool val) => { OnToggleSpeedChanged(5, speedNight.isOn); });
    }
    public void Start() {
        GameManager.instance.onMinuteTick.AddListener(OnMinuteTick);
        dayTargetY = clockDay.anchoredPosition.y;
        // The night position is one panel height below the day position.
        nightTargetY = clockDay.anchoredPosition.y - clockDay.sizeDelta.y;

        nightSpeedShownY = nightSpeedTransform.anchoredPosition.y;
        // The hidden position sits nightSpeedDiff (20) units above the shown one.
        nightSpeedHiddenY = nightSpeedTransform.anchoredPosition.y + nightSpeedDiff;
    }
    public void Init() {
        OnMinuteTick(WorldTime.GetMinutesOfHour(GameManager.instance.GetWorldTime()), 0);
    }
    public void ToggleSpeed(int level) {
        if(level == 0) {
            speedS.isOn = true;
        }else if(level == 1) {
            speedI.isOn = true;
        }else if(level == 2) {
            speedII.isOn = true;
        }else if(level == 3) {
            speedIII.isOn = true;
        }else if (level == 4) {
            speedIV.isOn = true;
        }else if(level == 5 && speedNight.interactable) {
            speedNight.isOn = true;
        }
    }

    public void OnToggleSpeedChanged(int level, bool val) {
        if(val) {
            GameManager.instance.SetGameSpeedLvl(level);
        }
    }

    public void OnMinuteTick(uint minutes, uint minutesAdded) {
        //Set Day Progress
        //set rotation
        float angle;
        // The large hand makes one turn per half day: a day progress of 0.25 gives -180 degrees,
        // and 0.75 becomes 0.25 after subtracting 0.5, also -180; negative z angles turn
        // clockwise.
        if (WorldTime.IsTimeAM(GameManager.instance.GetWorldTime())) { //AM
            angle = -360f * (WorldTime.GetDayProgress(GameManager.instance.GetWorldTime()) * 2f);
        } else { //PM
            angle = -360f * ((WorldTime.GetDayProgress(GameManager.instance.GetWorldTime()) - 0.5f) * 2f);
        }
        largeArrow.rotation = Quaternion.Euler(0f, 0f, angle);

        //Set Yearly Progress
        angle = -360f * (WorldTime.GetYearProgress(GameManager.instance.GetWorldTime()));
        smallArrow.rotation = Quaternion.Euler(0f, 0f, angle);
    }

    private void Update() {
        // A fraction of the full travel per frame, so a complete slide takes animationLength (2)
        // seconds.
        float amount = Time.deltaTime / animationLength;

        //Slide day down
        float targetPosY = clockDay.anchoredPosition.y;
        // The current position is turned into a 0 to 1 fraction between night (0) and day (1),
        // nudged, clamped, then mapped back, so a change of direction mid-slide starts from where
        // the panel is; with day at 0 and night at -100, y = -50 gives 0.5.
        float currPercent = (targetPosY - nightTargetY) / (dayTargetY - nightTargetY);
        if (WorldTime.IsTimeAM(GameManager.instance.GetWorldTime())) { //slide day down
            currPercent = Mathf.Clamp01(currPercent + amount);
        } else { //slide day up
            currPercent = Mathf.Clamp01(currPercent - amount);
        }
        targetPosY = nightTargetY + ((dayTargetY - nightTargetY) * currPercent);
        clockDay.anchoredPosition = new Vector2(clockDay.anchoredPosition.x, targetPosY);

        //Toggle night speed UI
        float nightSpeedTargetPosY = nightSpeedTransform.anchoredPosition.y;
        // Same scheme with shown as 0 and hidden as 1, so during night sleep time the control
        // moves toward its shown position.
        float currSpeedPercent = (nightSpeedTargetPosY - nightSpeedShownY) / (nightSpeedHiddenY - nightSpeedShownY);
        bool isNightSleepTime = WorldTime.IsNightSleepTime(GameManager.instance.GetWorldTime());
        if (isNightSleepTime) { //slide speedUI down
            currSpeedPercent = Mathf.Clamp01(currSpeedPercent - amount);
        } else { //slide speedUI up
            currSpeedPercent = Mathf.Clamp01(currSpeedPercent + amount);
        }
        nightSpeedTargetPosY = nightSpeedShownY + ((nightSpeedHiddenY - nightSpeedShownY) * currSpeedPercent);
        nightSpeedTransform.anchoredPosition = new Vector2(nightSpeedTransform.anchoredPosition.x, nightSpeedTargetPosY);

        // Toggle Interctability for Night Speed Toggle
        speedNight.interactable = isNightSleepTime;

        // If the night speed is no longer available, switch to speed level 4
        if (speedNight.isOn && !isNightSleepTime) speedIV.isOn = true;
    }
}
