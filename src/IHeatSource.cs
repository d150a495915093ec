/*
 * Heat emitter at a grid cell that reports its state, temperature and change event, and can be
 * refilled and switched on or off.
 */
using UnityEngine;
public interface IHeatSource
{
    bool IsHeatSourceActive();
    float GetHeatSourceTemperature();
    Vector3Int GetPosInGrid();
    HeatSourceChangedEvent GetOnHeatSourceChangedEvent();
    bool RequiresRefill();
    void Refill();
    void TurnOn();
    void TurnOff();
}
