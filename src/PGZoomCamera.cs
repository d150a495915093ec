using System.Collections.Generic;

/// <summary>
/// Tutorial goal completed once the player has zoomed the camera both in and out.
/// </summary>
public class PGZoomCamera : PGControls
{
    public PGZoomCamera() : base(new List<InputActionPerformedData>
    {
        new InputActionPerformedData(PlayerManager.instance.GetMainInputActions().Global.Zoom, InputActionValueType.FloatAction)
    })
    {
    }
}
