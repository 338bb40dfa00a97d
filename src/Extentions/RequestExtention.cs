/*
 * Reads the waiter id from a Dojo requestor, giving null when any link is null.
 */
using Dojo.Net.EPOS.Server.Schema;

namespace Resto.Front.Api.DojoPaymentPlugin.Extentions {
    internal static class RequestExtention {
        internal static string GetWaiterId(this RequestorInfo requestorInfo) 
            => requestorInfo?.CardMachineRequestorInfo?.WaiterId?.ToString();
    }
}
