// Stand-in for the product's always-on logging service (libctxlogfileserviceCLI), which is not
// installed on these machines: starting it answers the "disabled or not installed" status.
namespace libctxlogfileserviceCLI
{
    public static class AoLog
    {
        /// <summary>
        /// The status the service gives when it is disabled or not installed.
        /// </summary>
        public const int AOLOG_S_DISABLED = unchecked((int)0x20040001);

        public static int CtxAoLogStart() => AOLOG_S_DISABLED;

        /// <summary>
        /// With no service running there is no session to add the provider to.
        /// </summary>
        public static int CtxAoLogEnableProvider(Guid providerGuid) => AOLOG_S_DISABLED;

        public static int CtxAoLogStop() => 0;
    }
}
