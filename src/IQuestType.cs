/// <summary>
/// Quest behavior saved and loaded as JSON strings, with removal and expiry checks and a link to
/// its parent Quest.
/// </summary>
public interface IQuestType
{
    string Serialize();
    void LoadSaveData(string json);
    void BindSaveData(string json);
    bool CanBeRemoved();
    bool CanExpire();
    void SetParent(Quest parent);
}
