/*
 * Computes the rectangle of cell offsets an object covers for a given rotation, relative to its
 * pivot. Objects that cannot rotate always get the unrotated rectangle from the origin.
 */
using UnityEngine;

[System.Serializable]
public class RotationSettings
{
    public bool rotateable;
    public bool mirrorRotation;

    public Rect GetCellRectToRotation(int rotation, Vector2Int size, Vector2Int pivot)
    {
        // An unmatched rotation value, such as 45, leaves this rect at its default of all zeros.
        Rect cellRect = new Rect();
        
        // At 90 and 270 the width and height of size swap, and the pivot's components swap with
        // them.
        if (rotateable)
        {
            switch (rotation)
            {
                case 0:
                    cellRect.xMin = 0 - pivot.x;
                    cellRect.xMax = size.x - pivot.x;
                    cellRect.yMin = 0 - pivot.y;
                    cellRect.yMax = size.y - pivot.y;
                    break;

                // Example: size (3,2) and pivot (1,0) give x from 0 to 2 and y from -1 to 2.
                case 90:
                    cellRect.xMin = 0 - pivot.y;
                    cellRect.xMax = size.y - pivot.y;
                    cellRect.yMin = 0 - pivot.x;
                    cellRect.yMax = size.x - pivot.x;
                    break;

                // At 180 and 270 the area extends in the negative direction, offset by one. Size
                // (3,2) and pivot (1,0) at 180 give x from -1 to 2 and y from -1 to 1.
                case 180:
                    cellRect.xMin = -size.x + 1 + pivot.x;
                    cellRect.xMax = 1 + pivot.x;
                    cellRect.yMin = -size.y + 1 + pivot.y;
                    cellRect.yMax = 1 + pivot.y;
                    break;

                case 270:
                    cellRect.xMin = -size.y + 1 + pivot.y;
                    cellRect.xMax = 1 + pivot.y;
                    cellRect.yMin = -size.x + 1 + pivot.x;
                    cellRect.yMax = 1 + pivot.x;
                    break;
            }
        }
        else
        {
            // Without rotation the pivot is ignored and the rect spans 0 to size on both axes.
            cellRect.xMin = 0;
            cellRect.xMax = size.x;
            cellRect.yMin = 0;
            cellRect.yMax = size.y;
        }

        return cellRect;
    }
}
