/*
 * Creates one shared CCMviaCCMSDK on first call, under a lock, and keeps it in a static field. It
 * returns 0 once the instance exists, or 100 if construction threw.
 */
using System;

namespace LaunchProgressNotification
{
    public static class CCM
    {
        static readonly object lockObject = new object();

        /// <summary>
        /// Called by CCMviaCCMSDK.OnSessionSharingEvent with each sharing event's transaction ID.
        /// </summary>
        public static Action<string> SharedSessionHandler;
        private static CCMviaCCMSDK ccmsdk = null;
        public static int LaunchEx()
        {
            lock (lockObject)
            {
                try
                {
                    // we don't need receiver but CCMInitialize calls is Receiver
                    // hence passing Receiver as connection name
                    if (ccmsdk == null)
                    {
                        ccmsdk = new CCMviaCCMSDK("Receiver");
                    }
                    return 0;
                }
                catch (Exception ex)
                {
                    Tracer.WriteLine(CdfTrace.Category.ErrorReportable, "CCM LaunchEx failed: " + ex.Message);
                    // The field stays null after a failure, so the next call tries construction
                    // again.
                    return 100;
                }
            }
        }
    }
}
