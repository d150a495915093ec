/*
 * Anything that reports its position as an integer grid cell.
 */
using Unity.Collections;


    public interface IGridObject
    {
        UnityEngine.Vector3Int GetPosInGrid();
    }
