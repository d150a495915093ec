/// <summary>
/// Asset holding theatre schedule hours, seat reservation minutes and ticket price.
/// </summary>
[UnityEngine.CreateAssetMenu(fileName = "TheatreData", menuName = "Data/TheatreData")]
public class TheatreData : UnityEngine.ScriptableObject
{
    public int theatreStartWalkHour;
    public int theatreStartHour;
    public int theatreEndHour;
    public int theatreChairReservationMinutes;
    public int theatrePrice;
}
