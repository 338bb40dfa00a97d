/*
 * Exposes localized message strings, each fetched by its own property name through one shared
 * ResourceManager. The lookup uses the current UI culture and falls back to the neutral resources
 * when no culture-specific entry exists.
 */
using System.Resources;

namespace Resto.Front.Api.DojoPaymentPlugin.Resources
{
    internal static class DojoPATResources
    {
        /// <summary>
        /// ResourceManager(Type) takes its base name from the type's full name and searches that
        /// type's assembly, so the resource file must carry this namespace and class name.
        /// </summary>
        private static readonly ResourceManager ResourceManager = new ResourceManager(typeof(DojoPATResources));

        /// <summary>
        /// GetString returns null when no resource has the given name, so a renamed property yields
        /// null rather than an exception.
        /// </summary>
        internal static string NoSuchBill => ResourceManager.GetString(nameof(NoSuchBill));
        internal static string NoSessionWithID => ResourceManager.GetString(nameof(NoSessionWithID));
        internal static string NoTable => ResourceManager.GetString(nameof(NoTable));
        internal static string SessionLocked => ResourceManager.GetString(nameof(SessionLocked));
        internal static string SessionNotLocked => ResourceManager.GetString(nameof(SessionNotLocked));
        internal static string SessionRecorded => ResourceManager.GetString(nameof(SessionRecorded));
        internal static string PaidTooMuch => ResourceManager.GetString(nameof(PaidTooMuch));
        internal static string NeedToCloseOrderScreen => ResourceManager.GetString(nameof(NeedToCloseOrderScreen));
        internal static string PaymentNotRecorded => ResourceManager.GetString(nameof(PaymentNotRecorded));
        internal static string CloseOrderScreenWrn => ResourceManager.GetString(nameof(CloseOrderScreenWrn));
        internal static string PaymentError => ResourceManager.GetString(nameof(PaymentError));
        internal static string WaiterPinRequired => ResourceManager.GetString(nameof(WaiterPinRequired));
        internal static string UnknownTableName => ResourceManager.GetString(nameof(UnknownTableName));
    }
}
