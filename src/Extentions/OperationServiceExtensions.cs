/*
 * Chooses which orders the plugin offers for payment and authenticates a waiter by pin. The pin
 * falls back to a fixed default only when settings allow it.
 */
using Resto.Front.Api.UI;
using System.Collections.Generic;
using Resto.Front.Api.Data.Orders;
using System.Linq;
using Resto.Front.Api.Data.Orders.Extensions;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using System;
using Resto.Front.Api.DojoPaymentPlugin.Resources;
using Resto.Front.Api.Data.View;

namespace Resto.Front.Api.DojoPaymentPlugin.Extentions {
    internal static class OperationServiceExtensions {
        const string DefaultPin = "12344321";
        internal static IEnumerable<IOrder> GetOrders(this IOperationService operationService, ICredentials credentials) {
            // Closed orders are requested too, but only New and Bill orders with a positive sum
            // remain; banquet orders stay only when ShowReserveOrders is set.
            IEnumerable<IOrder> orders = operationService.GetOrders(onlyOpened: false, withPrecheckOrders: true)
                    .Where(a => Properties.DojoPlugin.Default.ShowReserveOrders || !a.IsBanquetOrder)
                    .Where(a => a.Status == OrderStatus.New || a.Status == OrderStatus.Bill)
                    .Where(a => a.ResultSum > decimal.Zero);

            // Waiter filtering applies only when enabled and credentials are given; orders with no
            // waiter are then dropped.
            if (Properties.DojoPlugin.Default.FilterTables && credentials != null) {
                IUser waiter = operationService.GetUser(credentials);
                return orders.Where(order => order.Waiter?.Id == waiter.Id);
            }
            return orders;
        }
        internal static ICredentials GetCredentials(this IOperationService operationService, string waiterPin) {
            if (operationService == null) {
                throw new ArgumentNullException(nameof(operationService));
            }

            try {
                // A missing pin uses DefaultPin only if CanUseDafaultPin is set; otherwise the
                // exception is logged as a warning and rethrown.
                string pin = waiterPin ?? DefaultPin;
                if(waiterPin == null) {
                    if (!Properties.DojoPlugin.Default.CanUseDafaultPin)
                        throw new AuthenticationException(DojoPATResources.WaiterPinRequired);
                }
                return operationService.AuthenticateByPin(pin);
            }
            catch (AuthenticationException ex) {
                PluginContext.Log.Warn(ex.Message);
                throw;
            }
        }        
    }
}
