/*
 * Four slider modes numbered 0 to 3; DifficultyOption is the default value.
 */
using UnityEngine;

public enum GameSettingSliderMode
{
    DifficultyOption = 0,
    DayLength = 1,
    SeasonLength = 2,
    LengthOfLife = 3
}
