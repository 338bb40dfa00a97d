/*
 * Gives the host one shared payment-processor instance, with the fixed key and display name it is
 * registered under.
 */
namespace Resto.Front.Api.DojoPaymentPlugin
{
    internal sealed class DojoPaymentProcessor : IExternalPaymentProcessor
    {
        public static DojoPaymentProcessor Instance { get; } = new DojoPaymentProcessor();

        public string PaymentSystemKey => "DojoPAT";

        public string PaymentSystemName => "Dojo Pay at Table";
    }
}
