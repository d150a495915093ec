// Stand-in for Unity's Unity.Jobs (Unity is not on this machine): IJob, JobHandle and the
// Schedule extension. There is no job system here: Schedule runs the job at once on the
// calling thread, so the handle it gives back is already complete.
using System;
using Unity.Collections;

namespace Unity.Jobs
{
    public interface IJob
    {
        void Execute();
    }

    public struct JobHandle
    {
        /// <summary>Waits for the job; jobs here have finished by the time their handle exists.</summary>
        public void Complete() { }

        public static void CompleteAll(NativeArray<JobHandle> jobs)
        {
            for (int i = 0; i < jobs.Length; i++)
                jobs[i].Complete();
        }
    }

    public static class IJobExtensions
    {
        /// <summary>Runs the job now, after its dependency (already complete here).</summary>
        public static JobHandle Schedule<T>(this T jobData, JobHandle dependsOn = default) where T : struct, IJob
        {
            dependsOn.Complete();
            jobData.Execute();
            return default;
        }
    }
}

namespace Unity.Jobs.LowLevel.Unsafe
{
    public static class JobsUtility
    {
        /// <summary>The worker threads a job system would have: one per core besides the main thread.</summary>
        public static int JobWorkerCount => Math.Max(1, Environment.ProcessorCount - 1);

        public static int JobWorkerMaximumCount => Math.Max(1, Environment.ProcessorCount - 1);
    }
}
