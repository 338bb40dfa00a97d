/*
 * Declares an internal static class that has no members.
 */
namespace Resto.Front.Api.DojoPaymentPlugin.Extentions
{
    internal static class UIExtentions
    {
    }
}
