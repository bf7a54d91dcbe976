// Stand-in for Microsoft.AppCenter (+ .Analytics, .Crashes) (not served here): written from the
// app's callers. Start keeps its arguments; nothing is sent anywhere.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        /// <summary>The secret given to the last Start call.</summary>
        public static string StartedAppSecret { get; private set; }

        /// <summary>The services given to the last Start call.</summary>
        public static IReadOnlyList<Type> StartedServices { get; private set; } = new Type[0];

        public static void Start(string appSecret, params Type[] services)
        {
            StartedAppSecret = appSecret;
            StartedServices = (Type[])(services ?? new Type[0]).Clone();
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics { }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes { }
}
