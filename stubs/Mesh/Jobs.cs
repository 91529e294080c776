// Stand-in for Unity.Jobs and Unity.Burst (Unity engine not available here): jobs run at once on the calling thread.
using System;
using System.Reflection;

namespace Unity.Jobs
{
    public interface IJobParallelFor
    {
        void Execute(int index);
    }

    /// <summary>A finished job: Schedule runs the work before it returns.</summary>
    public struct JobHandle
    {
        public void Complete() { }
    }

    public static class IJobParallelForExtensions
    {
        // Runs Execute for every index in order, then frees the job's [DeallocateOnJobCompletion] arrays.
        public static JobHandle Schedule<T>(this T jobData, int arrayLength, int innerloopBatchCount, JobHandle dependsOn = default) where T : struct, IJobParallelFor
        {
            for (int i = 0; i < arrayLength; i++) jobData.Execute(i);
            foreach (var f in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (f.GetCustomAttribute<Unity.Collections.DeallocateOnJobCompletionAttribute>() != null)
                    f.FieldType.GetMethod("Dispose").Invoke(f.GetValue(jobData), null);
            return default;
        }
    }
}

namespace Unity.Burst
{
    [AttributeUsage(AttributeTargets.Struct | AttributeTargets.Class | AttributeTargets.Method)]
    public sealed class BurstCompileAttribute : Attribute { }
}

namespace Unity.Burst.CompilerServices
{
    /// <summary>Only here so that the namespace exists; the files take nothing from it.</summary>
    public static class Hint { }
}
