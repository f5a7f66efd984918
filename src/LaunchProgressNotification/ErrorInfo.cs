/*
 * Turns the newline-separated "Key: value" text returned by the error mapper into an ErrorInfo,
 * and supplies the error mapper's localization delegate, which traces each requested key and
 * returns an empty string.
 */
using System;

namespace LaunchProgressNotification
{
    public class ErrorInfo
    {
        public string ErrorMessage { get; set; }
        public string RecommendationMessage { get; set; }
        public string RemediationInfo { get; set; }
        public string RemediationAction { get; set; }
    }

    public static class ErrorInfoParser
    {
        public static ErrorInfo Parse(string errorDetails)
        {
            ErrorInfo errorInfo = new ErrorInfo();

            // Only '\n' splits lines. A trailing '\r' is removed later by Trim.
            string[] lines = errorDetails.Split('\n');
            foreach (string line in lines)
            {
                try
                {
                    // The split is limited to two parts, so a value keeps its own colons. For
                    // example, "Error Message: Code: 5" gives the key "Error Message" and the
                    // value "Code: 5".
                    string[] parts = line.Split(new[] { ':' }, 2);
                    if (parts.Length != 2)
                        continue;

                    string key = parts[0].Trim();
                    string value = parts[1].Trim();

                    // Keys must match exactly, case included. Unknown keys are ignored, and a
                    // repeated key keeps its last value.
                    switch (key)
                    {
                        case "Error Message":
                            errorInfo.ErrorMessage = value;
                            break;
                        case "Recommendation Message":
                            errorInfo.RecommendationMessage = value;
                            break;
                        case "Remediation Info":
                            errorInfo.RemediationInfo = value;
                            break;
                        case "Remediation Action":
                            errorInfo.RemediationAction = value;
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error processing line: " + ex.Message);
                    // Any exception discards everything parsed so far and makes the whole result
                    // null.
                    errorInfo = null;
                    break;
                }

            }

            return errorInfo;
        }
    }

    public class LocalizationParameterDelegate : LibCtxErrormapperWinManagedInterop.ICtxLocalizationParameterDelegateCli
    {
        public string LocalizedParameterValueForKey(string key)
        {
            Tracer.WriteLine(CdfTrace.Category.Core, "LocalizedParameterValueForKey: Key - " + key);
            return string.Empty;
        }
    }
}
