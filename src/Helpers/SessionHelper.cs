/*
 * Answers Dojo's table-session and bill queries from the front-office orders, mapping one order to
 * one session and one bill, each keyed by the order Id. Each public call fetches orders from
 * PluginContext.Operations and builds fresh TableSession or Bill objects, so no order data is
 * cached. The only state kept across calls is the waiter map held by the shared Instance, which
 * gives each waiter a stable small integer for Dojo's Waiter.Id.
 */
using Dojo.Net.EPOS.Server.Schema;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.DojoPaymentPlugin.Extentions;
using Resto.Front.Api.DojoPaymentPlugin.Properties;
using Resto.Front.Api.DojoPaymentPlugin.Resources;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Resto.Front.Api.DojoPaymentPlugin.Helpers
{
    internal sealed class SessionHelper
    {
        private static SessionHelper _instance;

        /// <summary>
        /// Maps a waiter's Guid to an int assigned in first-seen order starting from 0: the first
        /// waiter met gets 0 and the next new one gets 1. Entries are never removed, so a waiter
        /// keeps the same number while this instance lives.
        /// </summary>
        private Dictionary<Guid, int> WaitersAsInt { get; init; } = new Dictionary<Guid, int>();

        public static SessionHelper Instance
        {
            get
            {
                // Created on first access and reused afterwards, so every caller shares the same
                // waiter numbering.
                if (_instance == null)
                {
                    _instance = new SessionHelper();
                }
                return _instance;
            }
        }

        public bool IsSessionExist(Guid guid)
        {
            var session = PluginContext.Operations.TryGetOrderById(guid);
            return session != null;
        }

        /// <summary>
        /// Returns false with a null session when no order has this Id. Otherwise it builds the
        /// session from the order's current state.
        /// </summary>
        public bool TryGetSession(Guid sessionId, out TableSession session)
        {
            var order = PluginContext.Operations.TryGetOrderById(sessionId);

            if (order is null)
            {
                session = null;
                return false;
            }

            session = GetSessionPrototype(order);
            return true;
        }

        public bool TryGetBill(Guid sessionId, out Bill bill)
        {
            var order = PluginContext.Operations.TryGetOrderById(sessionId);

            if (order is null)
            {
                bill = null;
                return false;
            }

            bill = GetBillPrototype(order);
            return true;
        }

        /// <summary>
        /// Every table is reported as Available, and a seating capacity of zero or less is sent as
        /// one cover.
        /// </summary>
        public IEnumerable<Table> GetTables() => PluginContext.Operations.GetTables()
                .Select(t => new Table()
                {
                    MaxCovers = t.SeatingCapacity > 0 ? t.SeatingCapacity : 1,
                    Name = t.Name,
                    Status = TableStatus.Available
                });

        private Bill GetBillPrototype(IOrder order)
        {
            // If the order has no item list, validItems is null, which gives a tax amount of 0 and
            // an empty item list.
            var validItems = order.Items?.Where(item => !item.Deleted);

            // PaidAmount counts only payments in Paid status, summed in decimal before a single
            // conversion to Dojo units.
            var result = new Bill()
            {
                TotalAmount = order.ResultSum.GetDojoAmount(),
                TaxAmount = validItems?.Sum(i => i.TaxAmount()) ?? 0,
                PaidAmount = order.Payments.Where(p => p.Status == PaymentStatus.Paid).Sum(p => p.Sum).GetDojoAmount(),
                Currency = DojoPlugin.Default.Currency,
                SessionId = order.Id,
                Items = validItems?.SelectMany(i => i.ToBillItem())?.ToList() ?? new List<BillItem>(0)
            };

            return result;
        }

        private static string GetTableName(IEnumerable<Data.Organization.Sections.ITable> orderTables)
        {
            string table = orderTables.FirstOrDefault()?.Name;
            // Uses the order's first table. An order without tables gets the localized
            // unknown-table name.
            return table ?? DojoPATResources.UnknownTableName;
        }

        private TableSession GetSessionPrototype(IOrder order)
        {
            if (!WaitersAsInt.ContainsKey(order.Waiter.Id))
                WaitersAsInt.Add(order.Waiter.Id, WaitersAsInt.Count());

            var waiterId = WaitersAsInt[order.Waiter.Id];

            var tableName = GetTableName(order.Tables);

            // IsPayable is true only while the order has no close time. Open and close times are
            // converted to UTC.
            var result = new TableSession()
            {
                Id = order.Id,
                CreatedAt = order.OpenTime.ToUniversalTime(),
                FinishedAt = order.CloseTime?.ToUniversalTime(),
                IsPayable = order.CloseTime is null,
                Name = order.Waiter.Name,
                TableName = tableName,
                Waiter = new Waiter()
                {
                    Id = waiterId,
                    Name = order.Waiter.Name,
                },
                NumberOfCovers = order.Guests.Count,
            };

            return result;
        }

        public Dictionary<Guid, TableSession> GetSessions(ICredentials credentials)
            => PluginContext.Operations.GetOrders(credentials).ToDictionary(k => k.Id, GetSessionPrototype);

        public Dictionary<Guid, Bill> GetBills()
            => PluginContext.Operations.GetOrders(false, false).ToDictionary(k => k.Id, GetBillPrototype);
    }
}
