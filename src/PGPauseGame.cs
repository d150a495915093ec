/// <summary>
/// Tutorial goal completed when the game gets paused, by key or from the clock UI.
/// </summary>
public class PGPauseGame : PlayerGoal
{
    public PGPauseGame() : base(null, null)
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
    /// The event carries the speed multiplier; 0 is paused.
    /// </summary>
    public void OnGameSpeedChanged(float gameSpeedMultiplier)
    {
        if (gameSpeedMultiplier == 0f)
        {
            CompleteGoal();
        }
    }
}
