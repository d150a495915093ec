using UnityEngine;

namespace Unity.Screenshots
{
    /// <summary>
    /// Results Data Type Format Enum.
    /// </summary>
    public enum ScreenshotType
    {
        /// <summary>
        /// Raw uncompressed image data.
        /// Results Data Type Format Raw.
        /// </summary>
        Raw = 0,

        /// <summary>
        /// Compressed image data.
        /// Results Data Type Format PNG.
        /// </summary>
        Png = 1
    };
}
