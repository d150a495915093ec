// Stand-in for the client of Unity's user reporting package (Unity.Cloud.UserReporting; the package
// and its service are not on this machine): the client builds user reports locally. Nothing is sent
// anywhere: a report "sent" is kept in SentUserReports. (src/Unity/** holds a few enums of the
// package; stubs/ is built before src/ and cannot use them, and nothing here needs them.)
using System;
using System.Collections.Generic;
using Unity.Cloud.UserReporting.Client;

namespace Unity.Cloud.UserReporting
{
    public class UserReport
    {
        public string Summary;
        public DateTime CreatedAt;
    }
}

namespace Unity.Cloud.UserReporting.Client
{
    public class UserReportingClient
    {
        public List<UserReport> SentUserReports { get; } = new List<UserReport>();

        /// <summary>Builds a report and hands it to callback at once.</summary>
        public void CreateUserReport(Action<UserReport> callback)
        {
            callback(new UserReport { CreatedAt = DateTime.UtcNow });
        }

        /// <summary>Keeps the report locally; there is no service to send it to.</summary>
        public void SendUserReport(UserReport report)
        {
            SentUserReports.Add(report);
        }
    }
}

namespace Unity.Cloud.UserReporting.Plugin
{
    public static class UnityUserReporting
    {
        public static UserReportingClient CurrentClient { get; private set; }

        /// <summary>Makes a new client the current one.</summary>
        public static void Configure()
        {
            CurrentClient = new UserReportingClient();
        }
    }
}
