namespace Unity.Cloud.Authorization
{
    /// <summary>
    /// The level of a license.
    /// </summary>
    public enum LicenseLevel
    {
        /// <summary>
        /// No enabled license.
        /// </summary>
        None = 0,

        /// <summary>
        /// A personal subscription to a Unity pro product.
        /// </summary>
        Personal = 10,

        /// <summary>
        /// A Plus pro subscription to a Unity pro product.
        /// </summary>
        Plus = 20,

        /// <summary>
        /// A pro subscription to a Unity pro product.
        /// </summary>
        Pro = 30
    }
}
