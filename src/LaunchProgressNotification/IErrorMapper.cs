/*
 * Contract that turns a ProgressInfo launch record into an ErrorInfo.
 */
namespace LaunchProgressNotification
{
    public interface IErrorMapper
    {
        ErrorInfo GetErrorInfo(ProgressInfo item);
    }
}
