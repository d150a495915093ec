/*
 * Cursor modes whose implicit values count from 0 in declaration order, so reordering the members
 * changes their numbers.
 */
using UnityEngine;

public enum CursorModes
{
    Idle,
    IdleHighlightRoom,
    DrawSingleObject,
    DrawRectangle,
    DrawRectangleCentered,
    DrawFilledRectangle,
    DrawFilledRectangleCentered,
    DrawCursorFromBuilding,
}
