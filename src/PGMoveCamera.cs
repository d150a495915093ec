using System.Collections.Generic;

/// <summary>
/// Tutorial goal completed once the player has moved the camera in all four directions.
/// </summary>
public class PGMoveCamera : PGControls
{
    public PGMoveCamera() : base(new List<InputActionPerformedData>
    {
        new InputActionPerformedData(PlayerManager.instance.GetMainInputActions().Global.MoveCamera, InputActionValueType.VectorAction)
    })
    {
    }
}
