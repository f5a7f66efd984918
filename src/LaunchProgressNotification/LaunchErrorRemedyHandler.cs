/*
 * Translates remedy names into RemedyType values and answers whether a remedy offers an action and
 * which message to show for it. A single instance, created on first use, holds three fixed lookup
 * tables: names to types, types to resource messages, and the list of actionable types.
 */
using LaunchProgressNotification.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace LaunchProgressNotification
{
    public class LaunchErrorRemedyHandler
    {
        private static LaunchErrorRemedyHandler? _instance;

        private LaunchErrorRemedyHandler()
        {
        }

        /// <summary>
        /// Created on first access; every later access returns that same object.
        /// </summary>
        public static LaunchErrorRemedyHandler Instance
        {
            get
            {
                //Null check operator changed to allow null. Hence null check is added
                if (_instance == null)
                {
                    _instance = new LaunchErrorRemedyHandler();
                }
                return _instance;
            }
        }
        public enum RemedyType
        {
            None,
            RestartVDA,
            RestartCWA,
            ReLogin,
            RefreshCWA,
            WaitAndRetry
        }

        /// <summary>
        /// Keys compare case-insensitively, so "restartvda" and "RestartVDA" both give
        /// RemedyType.RestartVDA.
        /// </summary>
        private Dictionary<string, RemedyType> remedyMap = new Dictionary<string, RemedyType>(StringComparer.OrdinalIgnoreCase)
        {
            { "RestartVDA", RemedyType.RestartVDA },
            { "RestartCWA", RemedyType.RestartCWA },
            { "ReLogin", RemedyType.ReLogin },
            { "RefreshCWA", RemedyType.RefreshCWA },
            { "WaitAndRetry", RemedyType.WaitAndRetry }
        };

        /// <summary>
        /// Only RestartVDA and RestartCWA have messages; GetRemedyMessage returns an empty string
        /// for every other type.
        /// </summary>
        private Dictionary<RemedyType, string> remedyMessage = new Dictionary<RemedyType, string>()
        {
            { RemedyType.RestartVDA, ProgressNotificationResource.RemedyRestartVDA },
            { RemedyType.RestartCWA, ProgressNotificationResource.RemedyRestartCWA }
        };

        // Define actionable remedies
        private List<RemedyType> actionableRemedies = new List<RemedyType>
        {
            RemedyType.RestartVDA,
            RemedyType.RestartCWA
        };
        public RemedyType GetRemedyType(string remedy)
        {
            // Checked first because a null key would make TryGetValue throw.
            if (string.IsNullOrEmpty(remedy))
            {
                return RemedyType.None;
            }
            // Unknown names such as "Reboot" fall back to None instead of throwing.
            return remedyMap.TryGetValue(remedy, out var val) ? val : RemedyType.None;
        }
        public bool IsRemedyActionable(RemedyType remedy)
        {
            // Only RestartVDA and RestartCWA count as actionable; None, ReLogin, RefreshCWA and
            // WaitAndRetry do not.
            return actionableRemedies.Contains(remedy);
        }
        public string GetRemedyMessage(RemedyType remedy)
        {
            return remedyMessage.TryGetValue(remedy, out var message) ? message : string.Empty;
        }
    }
}
