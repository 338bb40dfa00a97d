/*
 * Turns one order line from the front-office API into a Dojo BillItem, and totals the tax
 * contained in a set of lines. The private constructor reads the line's values by property name,
 * so product, service and compound-component lines share one path. It also looks up the product's
 * group and its live modifiers. ToBillItem converts money to Dojo's integer units through
 * GetDojoAmount, while TaxAmount works on the unconverted decimal sums.
 */
using Dojo.Net.EPOS.Server.Schema;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.DojoPaymentPlugin.Extentions;
using Resto.Front.Api.DojoPaymentPlugin.Properties;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Resto.Front.Api.DojoPaymentPlugin.Helpers
{
    /// <summary>
    /// Adapts v8 <see cref="IOrderRootItem"/> to DojoSDK <see cref="BillItem"/>
    /// </summary>
    internal sealed class OrderRootAdapter
    {
        private Guid Id { get; }
        private string Name { get; }
        private decimal AmountPerItem { get; }
        internal decimal TaxPercent { get; }
        internal decimal ResultSum { get; }
        internal string Category { get; }
        public List<BillItemModifier> Modifiers { get; }

        private OrderRootAdapter(IOrderRootItem item)
        {
            Id = item.Id;
            // AmountPerItem and ResultSum both take the item's ResultSum. ToBillItem sends the item with
            // Quantity 1, so the terminal line total matches the order line total.
            AmountPerItem = item.PropertyByName<decimal>("ResultSum");
            // A line with no tax percentage becomes 0% and is only logged as a warning, so it adds
            // nothing to TaxAmount.
            TaxPercent = item.PropertyByName<decimal?>(nameof(TaxPercent)) ?? 0;
            if (TaxPercent == 0)
                PluginContext.Log.WarnFormat("Product {0}: 0% tax", item.Id);

            ResultSum = item.PropertyByName<decimal>("ResultSum");

            // Name and Category stay null when the line exposes no Product, and Modifiers stays
            // null without AssignedModifiers. ToBillItem passes these on as they are, except
            // Category.
            if (item.PropertyByName<IProduct>(nameof(IOrderProductItem.Product)) is IProduct product)
            {
                Category = GetProductGroup(product)?.Name;
                Name = product.Name ?? product.Id.ToString();
            }

            if (item.PropertyByName<IEnumerable<IOrderModifierItem>>(nameof(IOrderProductItem.AssignedModifiers)) is IEnumerable<IOrderModifierItem> modifiers)
            {
                Modifiers = GetModifiers(modifiers).ToList();
            }
        }

        public OrderRootAdapter(IOrderProductItem productItem) : this((IOrderRootItem)productItem) { }
        public OrderRootAdapter(IOrderServiceItem serviceItem) : this((IOrderRootItem)serviceItem) { }
        public OrderRootAdapter(IOrderCompoundItemComponent compoundItemComponent) : this(compoundItemComponent as IOrderRootItem) { }

        /// <summary>
        /// Extracts parent of product, returns null if there is no parent
        /// </summary>
        /// <param name="product"></param>
        /// <returns></returns>
        private IProductGroup GetProductGroup(IProduct product)
        {
            // Returns the first group, in GetProductGroups order, whose child products include
            // this product's Id. It queries the children of one group after another until it finds
            // a match, so a single lookup can touch every group.
            foreach (var group in PluginContext.Operations.GetProductGroups())
                if (PluginContext.Operations.GetChildProductsByProductGroup(group).Any(pr => pr.Id == product.Id))
                    return group;
            return null;
        }

        private IEnumerable<BillItemModifier> GetModifiers(IEnumerable<IOrderModifierItem> orderModifiers)
        {
            // Deleted modifiers are dropped. Quantity is the modifier amount cast to int, so 1.5
            // becomes 1. The price goes through GetDojoAmount, which throws OverflowException if
            // the scaled value does not fit in an int.
            return orderModifiers.Where(m => !m.Deleted).Select(m =>
            {
                return new BillItemModifier()
                {
                    Id = m.Id.ToString(),
                    Name = m.Product.FullName,
                    AmountPerModifier = m.Price.GetDojoAmount(),
                    Quantity = (int)m.Amount,
                };
            });
        }

        public BillItem ToBillItem()
        {
            var result = new BillItem()
            {
                Id = Id.ToString(),
                AmountPerItem = AmountPerItem.GetDojoAmount(),
                Name = Name,
                Quantity = 1,
            };

            // A missing category becomes an empty list rather than null.
            result.Category = (Category == null) ? new List<string>(0) : new List<string>() { Category };
            // LastOrderedAt is the local time at which ToBillItem runs, not the time the item was
            // ordered.
            result.LastOrderedAt = DateTime.Now;
            result.Modifiers = Modifiers;

            return result;
        }

        /// <summary>
        /// Extracts the tax already contained in each tax-inclusive sum, and converts only the
        /// total. For example, ResultSum 120 at 20% gives 20 × 120 / (100 + 20) = 20. The
        /// conversion to Dojo units therefore happens once on the sum, not per line.
        /// </summary>
        public static int TaxAmount(IEnumerable<OrderRootAdapter> adapters)
            => adapters.Sum(i => i.TaxPercent * i.ResultSum / (100 + i.TaxPercent)).GetDojoAmount();
    }
}
