// Stands in for Android.Runtime: the resource id hook the generated Resource class calls, the
// runtime's unhandled-Java-exception event, and the [GeneratedEnum] marker.
using System;

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        /// <summary>On a device this fixes up library resource ids; here the ids are already final.</summary>
        public static void UpdateIdValues()
        {
        }
    }

    public static class AndroidEnvironment
    {
#pragma warning disable CS0067 // No Java code runs here, so nothing raises it.
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;
#pragma warning restore CS0067
    }

    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }
}
