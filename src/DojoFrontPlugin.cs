/*
 * Registers the single DojoPaymentProcessor instance with the host's operations and reads
 * ApiClient.Instance at load; disposing the plug-in disposes that client.
 */
using Resto.Front.Api.DojoPaymentPlugin.Api;

namespace Resto.Front.Api.DojoPaymentPlugin
{
    public sealed class DojoFrontPlugin : IFrontPlugin
    {
        public DojoFrontPlugin()
        {
            PluginContext.Operations.RegisterPaymentSystem(DojoPaymentProcessor.Instance);
            _ = ApiClient.Instance;
        }

        public void Dispose()
        {
            ApiClient.Instance.Dispose();
        }
    }
}
