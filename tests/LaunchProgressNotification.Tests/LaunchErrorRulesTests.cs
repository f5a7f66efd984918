/*
 * Tests the remedy-name rules of LaunchErrorRemedyHandler, that its messages come from the
 * resource class, and how Utility.ExtractErrorCodes splits an error string into a title and a
 * code.
 */
using LaunchProgressNotification.Resources;

namespace LaunchProgressNotification.Tests;

public class LaunchErrorRulesTests
{
    [Fact]
    public void RemedyHandler_MatchesNamesIgnoringCaseAndOnlyRestartsAreActionable()
    {
        LaunchErrorRemedyHandler handler = LaunchErrorRemedyHandler.Instance;

        // Matching ignores case, so "restartvda" maps to RestartVDA, while null and an unknown
        // name such as "Reboot" fall back to None.
        Assert.Equal(LaunchErrorRemedyHandler.RemedyType.RestartVDA, handler.GetRemedyType("restartvda"));
        Assert.Equal(LaunchErrorRemedyHandler.RemedyType.None, handler.GetRemedyType(null));
        Assert.Equal(LaunchErrorRemedyHandler.RemedyType.None, handler.GetRemedyType("Reboot"));
        // Only the two restart remedies count as actionable; ReLogin does not.
        Assert.True(handler.IsRemedyActionable(LaunchErrorRemedyHandler.RemedyType.RestartVDA));
        Assert.True(handler.IsRemedyActionable(LaunchErrorRemedyHandler.RemedyType.RestartCWA));
        Assert.False(handler.IsRemedyActionable(LaunchErrorRemedyHandler.RemedyType.ReLogin));
    }

    [Fact]
    public void RemedyHandler_MessagesComeFromTheResources()
    {
        LaunchErrorRemedyHandler handler = LaunchErrorRemedyHandler.Instance;

        // Without this check, an empty resource string would match an empty message and pass
        // trivially.
        Assert.False(string.IsNullOrEmpty(ProgressNotificationResource.RemedyRestartVDA));
        Assert.Equal(ProgressNotificationResource.RemedyRestartVDA, handler.GetRemedyMessage(LaunchErrorRemedyHandler.RemedyType.RestartVDA));
        Assert.Equal(ProgressNotificationResource.RemedyRestartCWA, handler.GetRemedyMessage(LaunchErrorRemedyHandler.RemedyType.RestartCWA));
        // A remedy with no resource message yields an empty string, not null.
        Assert.Equal(string.Empty, handler.GetRemedyMessage(LaunchErrorRemedyHandler.RemedyType.WaitAndRetry));
    }

    [Fact]
    public void ExtractErrorCodes_SplitsTitleAndCodeAtTheFirstColon_AndLeavesBothWithoutOne()
    {
        string title = "unset", code = "unset";
        // Only the first colon splits: "LAUNCHERR:ECA-101007:x" gives title "LAUNCHERR" and code
        // "ECA-101007:x".
        Utility.ExtractErrorCodes("LAUNCHERR:ECA-101007:x", ref title, ref code);
        Assert.Equal(("LAUNCHERR", "ECA-101007:x"), (title, code));

        title = "unset"; code = "unset";
        // With no colon, both ref arguments keep the values they came in with.
        Utility.ExtractErrorCodes("ECA-101007", ref title, ref code);
        Assert.Equal(("unset", "unset"), (title, code));
    }
}
