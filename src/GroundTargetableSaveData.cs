/// <summary>
/// Plain serializable data holder for saved clay and sand amounts, a reservable-module record,
/// elapsed time, and mountain type and mining progress.
/// </summary>
[System.Serializable]
public class GroundTargetableSaveData : ISerializableItem
{
    public int clayAmount;
    public int sandAmount;
    public AgentPlanReservableModuleSaveData agentPlanReservableModule;
    public float timePassed;
    public bool wasGeneratedMountain;
    public int mountainType;
    public float minedPercentage;
}
