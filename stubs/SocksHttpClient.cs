// Stand-in for the product's networking library (CtxNetworkingCli), which can't be had here. It
// holds the HTTP client that carries requests through the gateway, with the gateway as its proxy
// and the STA ticket on every request.
using System.Net;
using System.Runtime.CompilerServices;
using CtxUtilsCli;

namespace CtxNetworkingCli
{
    public class SocksHttpClient : IDisposable
    {
        private readonly ICtxUtilsLoggerDelegateCli logger;
        private readonly HttpClient httpClient;

        public event EventHandler OnConnectionResetRequired;

        public SocksHttpClient(ICtxUtilsLoggerDelegateCli logger, string staTicket, string socksServerUrl)
        {
            this.logger = logger;
            httpClient = new HttpClient(new HttpClientHandler { Proxy = new WebProxy(socksServerUrl), UseProxy = true });
            httpClient.DefaultRequestHeaders.Add("X-STA-Ticket", staTicket);
            Log($"Gateway client created for Destination: {socksServerUrl} with ticket {staTicket}");
        }

        /// <summary>
        /// A request that fails to connect asks the owner to make a new client.
        /// </summary>
        internal async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request)
        {
            try
            {
                return await httpClient.SendAsync(request).ConfigureAwait(false);
            }
            catch (HttpRequestException ex)
            {
                Log($"Request through the gateway failed: {ex.Message}");
                OnConnectionResetRequired?.Invoke(this, EventArgs.Empty);
                throw;
            }
        }

        private void Log(string message, [CallerMemberName] string functionName = "", [CallerFilePath] string fileName = "", [CallerLineNumber] int lineNumber = 0)
        {
            logger?.LogInfo(fileName, functionName, message, (uint)lineNumber);
        }

        public void Dispose()
        {
            httpClient.Dispose();
        }
    }
}
