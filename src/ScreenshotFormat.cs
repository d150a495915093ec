/*
 * Image formats for screenshots, PNG at zero and JPG at one.
 */
using UnityEngine;

public enum ScreenshotFormat
{
    PNG,
    JPG
}
