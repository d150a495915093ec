/// <summary>
/// Pairs a save's date-time text with its file name, stored as given.
/// </summary>
public struct SaveGameFile
{
    public string dateTime;
    public string fileName;

    public SaveGameFile(string dateTime, string fileName)
    {
        this.dateTime = dateTime;
        this.fileName = fileName;
    }
}
