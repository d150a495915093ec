/*
 * Holds open and dragging flags for a dropdown, written by UIDropdownOpenMonitorContent for other
 * code to read.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UIDropdownOpenMonitor : MonoBehaviour
{
    public bool isOpen;
    public bool isDragged;
}
