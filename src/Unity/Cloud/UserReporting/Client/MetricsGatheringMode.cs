namespace Unity.Cloud.UserReporting.Client
{
    /// <summary>
    /// Controls when metrics gathering is performed.
    /// </summary>
    public enum MetricsGatheringMode
    {
        /// <summary>
        /// Metrics gathering is done automatically.
        /// </summary>
        Automatic = 0,

        /// <summary>
        /// Metrics gathering is done manually.
        /// </summary>
        Manual,

        /// <summary>
        /// No metrics is gathered.
        /// </summary>
        Disabled
    }
}
