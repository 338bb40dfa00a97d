/*
 * Keeps one lazily created client that builds a Dojo tables connector from the plugin settings and
 * starts it against a new DojoApiServer without waiting for it. The connector runs until Dispose
 * cancels the token source it was started with. Errors thrown while constructing are logged and
 * rethrown, and later faults of the start task are only logged.
 */
using Dojo.Net.EPOS.Server;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Resto.Front.Api.DojoPaymentPlugin.Api {
    internal sealed class ApiClient : IDisposable {
        private static ApiClient _instance;
        private DojoTablesConnector DojoConnector { get; set; }
        private DojoApiServer DojoApiServer { get; set; }
        private bool disposedValue;
        /// <summary>
        /// Its token is passed to StartAsync, so the Cancel call in Dispose is what stops the
        /// running connector.
        /// </summary>
        private CancellationTokenSource CancellationTokenSource { get; } = new CancellationTokenSource();

        /// <summary>
        /// Creates the client on first access and returns that same object afterwards.
        /// </summary>
        public static ApiClient Instance {
            get {
                if (_instance == null) {
                    _instance = new ApiClient();
                }
                return _instance;
            }
        }
        ApiClient() {
            try {
                // AccountName is used as both reseller id and client id, and the initializer sets
                // ResellerId to the same value again.
                DojoConnector = new DojoTablesConnector(
#pragma warning disable CS0618 // Type or member is obsolete
                    resellerId: Properties.DojoPlugin.Default.AccountName,
                    resellerToken: Properties.DojoPlugin.Default.Token,
                    clientiD: Properties.DojoPlugin.Default.AccountName,
#pragma warning restore CS0618 // Type or member is obsolete
                    isSandbox: Properties.DojoPlugin.Default.IsSandbox)
                {
#pragma warning disable CS0618 // Type or member is obsolete
                    ResellerId = Properties.DojoPlugin.Default.AccountName
#pragma warning restore CS0618 // Type or member is obsolete
                };
                DojoApiServer = new DojoApiServer();
                // Not awaited. The catch below sees only synchronous exceptions; later faults of the
                // task are logged by the continuation.
                DojoConnector.StartAsync(DojoApiServer, CancellationTokenSource.Token).ContinueWith(
                    task => PluginContext.Log.Error("Dojo ApiClient connection failed", task.Exception.GetBaseException()),
                    TaskContinuationOptions.OnlyOnFaulted);
            }
            catch(Exception ex) {
                PluginContext.Log.Error("Dojo ApiClient connection failed", ex);
                // Rethrowing means the Instance getter never assigns _instance, so the next access
                // tries to construct the client again.
                throw;
            }
        }
        /// <summary>
        /// Stops the connector and marks the instance disposed; repeated calls change nothing.
        /// </summary>
        private void Dispose(bool disposing) {
            if (!disposedValue) {
                CancellationTokenSource.Cancel();
                disposedValue = true;
            }
        }
        public void Dispose() {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
