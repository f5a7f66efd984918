// Stand-in for the product's utilities library (CtxUtilsCli), which can't be had here: the logger
// interface that its libraries log through.
namespace CtxUtilsCli
{
    public interface ICtxUtilsLoggerDelegateCli
    {
        void LogFatal(string fileName, string functionName, string message, uint lineNumber);

        void LogError(string fileName, string functionName, string message, uint lineNumber);

        void LogWarning(string fileName, string functionName, string message, uint lineNumber);

        void LogInfo(string fileName, string functionName, string message, uint lineNumber);

        void LogVerbose(string fileName, string functionName, string message, uint lineNumber);

        void LogAOL(string fileName, string functionName, string message, uint lineNumber);
    }
}
