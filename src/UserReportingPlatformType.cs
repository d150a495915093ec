/*
 * Serializable choice of user reporting platform, Default at zero or Async.
 */
using System;

[Serializable]
public enum UserReportingPlatformType
{
    Default,
    Async
}
