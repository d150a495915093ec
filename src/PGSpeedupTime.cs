/// <summary>
/// Tutorial goal completed when time runs faster than normal speed, by key or from the clock UI.
/// When its group completes the clock is set back to normal speed (PlayerGoalsGroup).
/// </summary>
public class PGSpeedupTime : PlayerGoal
{
    public PGSpeedupTime() : base(null, null)
    {
    }

    override public void ActivateGoal()
    {
        GameManager.instance.onGameSpeedChanged.AddListener(OnGameSpeedChanged);
    }

    override public void DeactivateGoal()
    {
        GameManager.instance.onGameSpeedChanged.RemoveListener(OnGameSpeedChanged);
    }

    /// <summary>
    /// The event carries the speed multiplier; above 1 is faster than normal.
    /// </summary>
    public void OnGameSpeedChanged(float gameSpeedMultiplier)
    {
        if (gameSpeedMultiplier > 1f)
        {
            CompleteGoal();
        }
    }
}
