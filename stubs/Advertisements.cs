// Stand-in for the Unity Ads service: there is no ad network; showing an ad prints one line.
using System;

namespace UnityEngine.Advertisements
{
    public static class Advertisement
    {
        internal static bool initialized;
        public static void Initialize(string gameId, bool testMode) => initialized = true;
        public static bool IsReady() => initialized;
        public static void Show() => Console.WriteLine("ad: an advertisement was shown");
    }
}
