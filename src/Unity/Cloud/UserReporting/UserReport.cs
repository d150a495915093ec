namespace Unity.Cloud.UserReporting
{
    /// <summary>
    /// Level of events.
    /// </summary>
    public enum UserReportEventLevel
    {
        /// <summary>
        /// Informative severity.
        /// </summary>
        Info = 0,

        /// <summary>
        /// Success severity.
        /// </summary>
        Success = 1,

        /// <summary>
        /// Warning severity.
        /// </summary>
        Warning = 2,

        /// <summary>
        /// Error severity.
        /// </summary>
        Error = 3
    }


    /// <summary>
    /// Suggested appearance for UserReport.
    /// </summary>
    public enum UserReportAppearanceHint
    {
        /// <summary>
        /// Normal.
        /// </summary>
        Normal = 0,

        /// <summary>
        /// Normal appearance with landscape orientation.
        /// </summary>
        Landscape = 1,

        /// <summary>
        /// Normal appearance with portrait orientation.
        /// </summary>
        Portrait = 2,

        /// <summary>
        /// Large appearance, independent of orientation.
        /// </summary>
        Large = 3
    }
}
