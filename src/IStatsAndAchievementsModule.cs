public interface IStatsAndAchievementsModule
{
    /// <summary>
    /// Try to take the default GameStatsPack and apply it 
    /// </summary>
    void TryUnlockAchievementsAndStoreStats();
    /// <summary>
    /// Stats are stored only when StatsCanBeChanged returns true.
    /// </summary>
    bool StatsCanBeChanged();
    void MarkToStoreStats();
    void ResetAllStats();
}
