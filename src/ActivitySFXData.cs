/// <summary>
/// Holds the optional sound effects for an activity's start, ongoing execution, success and
/// failure; any slot may be left null.
/// </summary>
public class ActivitySFXData
{
    public SFXData onStart;
    public SFXData executing;
    public SFXData onSuccess;
    public SFXData onFail;

    public ActivitySFXData(SFXData onStart = null, SFXData executing = null, SFXData onSuccess = null, SFXData onFail = null)
    {
        this.onStart = onStart;
        this.executing = executing;
        this.onSuccess = onSuccess;
        this.onFail = onFail;
    }
}
