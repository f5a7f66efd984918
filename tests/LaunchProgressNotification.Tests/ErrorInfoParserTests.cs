/*
 * Checks that ErrorInfoParser.Parse maps four known keys to ErrorInfo fields and accepts both CRLF
 * and LF line ends.
 */
using LaunchProgressNotification;

namespace LaunchProgressNotification.Tests;

public class ErrorInfoParserTests
{
    [Fact]
    public void Parse_ReadsTheFourKeysSplittingAtTheFirstColonAndSkipsOtherLines()
    {
        // Only the first colon splits key from value, so "Error Message: Code: 5" gives "Code: 5";
        // lines with no colon or an unknown key leave no trace.
        ErrorInfo info = ErrorInfoParser.Parse(
            "Error Message: Code: 5\r\n" +
            "Recommendation Message: Retry\n" +
            "no colon here\n" +
            "Unknown Key: ignored\n" +
            "Remediation Info: Restart helps\n" +
            "Remediation Action: RestartCWA");

        Assert.Equal("Code: 5", info.ErrorMessage);
        Assert.Equal("Retry", info.RecommendationMessage);
        Assert.Equal("Restart helps", info.RemediationInfo);
        Assert.Equal("RestartCWA", info.RemediationAction);
    }
}
