/*
 * Turns order items into Dojo bill data by wrapping each item in one or two OrderRootAdapter
 * objects. Product and service items give one adapter, while compound items give one for the
 * primary and one for the secondary component. Other item types throw NotSupportedException once
 * the adapters are enumerated. Tax and bill items are both computed from these adapters.
 */
using Dojo.Net.EPOS.Server.Schema;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.DojoPaymentPlugin.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Resto.Front.Api.DojoPaymentPlugin.Extentions {
    internal static class IOrderRootItemExtention {
        /// <summary>
        /// Finds a public instance property by exact, case-sensitive name and returns default when
        /// none matches; a value of another type makes the cast throw.
        /// </summary>
        public static T PropertyByName<T>(this IOrderRootItem item, string propName) {
            var property = item.GetType()
                    .GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public)
                    .Where(p => p.Name.Equals(propName)).FirstOrDefault();
            return property != null ? (T)property.GetValue(item) : default;
        }
        public static int TaxAmount(this IOrderRootItem item) 
            => ToOrderRootAdapter(item).Sum(i => i.TaxPercent * i.ResultSum / (100 + i.TaxPercent)).GetDojoAmount();

        public static IEnumerable<BillItemModifier> GetModifiers(IEnumerable<OrderRootAdapter> adapters) {
            List<BillItemModifier> modifiers = new List<BillItemModifier>();
            foreach (OrderRootAdapter i in adapters) {
                // Adapters without modifiers are skipped, so the result can be empty but never
                // holds null lists.
                if(i.Modifiers != null) {
                    modifiers.AddRange(i.Modifiers);
                }
            }
            return modifiers;
        }
        public static IEnumerable<string> GetCategories(IEnumerable<OrderRootAdapter> adapters) 
            => adapters.Where(i => i.Category != null).Select(i => i.Category);
        public static IEnumerable<BillItem> ToBillItem(this IOrderRootItem item) 
            => from i in ToOrderRootAdapter(item)
                                select i.ToBillItem();

        /// <summary>
        /// Being an iterator, this runs its switch only when enumerated, so the exception for an
        /// unsupported type is raised then, not at the call.
        /// </summary>
        private static IEnumerable<OrderRootAdapter> ToOrderRootAdapter(this IOrderRootItem item) {
            switch(item) {
                case IOrderProductItem productItem: {
                        yield return new OrderRootAdapter(productItem);
                        break;
                    }
                case IOrderServiceItem serviceItem: {
                        yield return new OrderRootAdapter(serviceItem); 
                        break;
                    }
                case IOrderCompoundItem compoundItem: {
                        yield return new OrderRootAdapter(compoundItem.PrimaryComponent);
                        yield return new OrderRootAdapter(compoundItem.SecondaryComponent);
                        break;
                    }
                default: {
                        throw new NotSupportedException($"{item.GetType().Name} not supported.");
                    }
            }
        }
    }
}
