using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Host;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Resto.Front.Api.Data.Orders.Extensions;
using Resto.Front.Api.DojoPaymentPlugin.Api;
using Resto.Front.Api.DojoPaymentPlugin.Properties;
using Resto.Front.Api.DojoPaymentPlugin.Resources;
using Xunit;

namespace Resto.Front.Api.DojoPaymentPlugin.Tests
{
    /// <summary>
    /// Created once and shared by every test in PluginTests through IClassFixture, so the plug-in
    /// and its connection are started only once.
    /// </summary>
    public sealed class PluginFixture : IDisposable
    {
        public const string Url = "ws://127.0.0.1:5119/";
        public static readonly string RestaurantFile = Path.Combine(AppContext.BaseDirectory, "restaurant.json");
        private readonly IFrontPlugin plugin;

        /// <summary>
        /// The property initializers below run before this body, so Output, Restaurant and Cloud
        /// already exist here. The console is redirected before the plug-in starts so that its
        /// startup logging is captured. The URL and AccountName are set before StartPluginAsync,
        /// because the connection test expects the Cloud to see "test-account" as ResellerId.
        /// </summary>
        public PluginFixture()
        {
            Console.SetOut(Output);
            Environment.SetEnvironmentVariable("DOJO_TABLES_URL", Url);
            DojoPlugin.Default["AccountName"] = "test-account";
            // Blocking on Result means that no test runs until the plug-in has been started
            // against this Restaurant.
            plugin = Cloud.StartPluginAsync(Restaurant).Result;
        }

        public StringWriter Output { get; } = new StringWriter();
        public Restaurant Restaurant { get; } = Restaurant.Load(RestaurantFile);
        public Cloud Cloud { get; } = new Cloud(Url);

        /// <summary>
        /// The plug-in is disposed before the Cloud it is connected to.
        /// </summary>
        public void Dispose()
        {
            plugin.Dispose();
            Cloud.Dispose();
        }
    }

    public sealed class PluginTests : IClassFixture<PluginFixture>
    {
        /// <summary>
        /// These ids must match the orders in restaurant.json. Unknown is an id that no order has,
        /// and it is used to draw the "no such" errors.
        /// </summary>
        private const string Order1 = "00000000-0000-0000-0000-000000000001";
        private const string Order2 = "00000000-0000-0000-0000-000000000002";
        private const string Order3 = "00000000-0000-0000-0000-000000000003";
        private const string ClosedOrder = "00000000-0000-0000-0000-000000000004";
        private const string Unknown = "00000000-0000-0000-0000-000000000009";
        private readonly PluginFixture fixture;

        public PluginTests(PluginFixture fixture)
        {
            this.fixture = fixture;
            // The plug-in was started with this same Restaurant instance, so only its Orders are
            // replaced with a fresh copy from the file. Loading a new Restaurant would leave the
            // plug-in on the old one.
            fixture.Restaurant.Orders = Restaurant.Load(PluginFixture.RestaurantFile).Orders;
            DojoPlugin.Default.Reload();
        }

        private JToken Call(string method, object parameters)
        {
            var line = JsonConvert.SerializeObject(new { jsonrpc = "2.0", id = "7", method, @params = parameters });
            var answer = fixture.Cloud.SendAsync(line).Result;
            return answer == null ? null : JObject.Parse(answer);
        }

        /// <summary>
        /// The pin is sent as waiterId. A ListSessions request without requestorInfo is refused
        /// with WaiterPinRequired.
        /// </summary>
        private static object Waiter(int pin) => new { cardMachineRequestorInfo = new { waiterId = pin } };

        /// <summary>
        /// Always pays as waiter 1111. baseAmount is in minor units: 1000 becomes a payment with
        /// Sum 10 on the order.
        /// </summary>
        private JToken Pay(string sessionId, int baseAmount)
            => Call("RecordPayment", new { requestorInfo = Waiter(1111), payment = new { sessionId, baseAmount } });

        private IEnumerable<string> SessionIds(object parameters)
            => Call("ListSessions", parameters)["result"].Select(s => (string)s["id"]);

        /// <summary>
        /// The error code is read from error.data and the message from error.message. Pass a null
        /// code for refusals that carry no data, as in the waiter pin check.
        /// </summary>
        private static void AssertError(JToken answer, string code, string message)
        {
            Assert.Equal(code, (string)answer["error"]["data"]);
            Assert.Equal(message, (string)answer["error"]["message"]);
        }

        /// <summary>
        /// Output may be written on another thread, so this polls up to 50 times at 100 ms (about 5
        /// s) until the expected text shows up. It returns the output even if the text never
        /// appears, so that the caller's Contains assertion reports what was printed. Locking
        /// Console.Out lets a write in progress finish before the text is read.
        /// </summary>
        private string Printed(string expected)
        {
            for (var i = 0; i < 50 && !fixture.Output.ToString().Contains(expected); i++)
                Thread.Sleep(100);
            lock (Console.Out)
                return fixture.Output.ToString();
        }

        [Fact]
        public void StartRegistersThePaymentSystemAndConnectsWithTheAccount()
        {
            // Single also checks that exactly one payment system was registered.
            Assert.Equal("DojoPAT", Assert.Single(fixture.Restaurant.PaymentSystems).PaymentSystemKey);
            Assert.Equal("test-account", fixture.Cloud.ResellerId);
        }

        [Fact]
        public void StartLogsAFailedConnection()
        {
            Environment.SetEnvironmentVariable("DOJO_TABLES_URL", "ws://127.0.0.1:1/");
            try
            {
                // The non-public constructor is called with port 1, which nothing serves. The test
                // fails if the constructor throws, so the failure has to be logged, not raised.
                // The URL is restored in finally even when creation fails.
                Activator.CreateInstance(typeof(ApiClient), nonPublic: true);
            }
            finally
            {
                Environment.SetEnvironmentVariable("DOJO_TABLES_URL", PluginFixture.Url);
            }
            Assert.Contains("ERROR Dojo ApiClient connection failed", Printed("connection failed"));
        }

        [Fact]
        public void TablesAreListedByStatusAndFoundByName()
        {
            var tables = Call("ListTables", new { statuses = new[] { "Available" } })["result"];
            // Each table is checked as name:maxCovers, where maxCovers is the table's seating
            // capacity. Every table counts as Available and none as Occupied, even though orders
            // are open on them.
            Assert.Equal(new[] { "T1:4", "T2:2", "T3:6" }, tables.Select(t => $"{t["name"]}:{t["maxCovers"]}"));
            Assert.Empty(Call("ListTables", new { statuses = new[] { "Occupied" } })["result"]);
            Assert.Equal(2, (int)Call("GetTable", new { name = "T2" })["result"]["maxCovers"]);
        }

        [Fact]
        public void SessionsAreTheOpenOrdersFilteredByTheRequest()
        {
            var sessions = Call("ListSessions", new { requestorInfo = Waiter(1111) })["result"];
            // Only orders 1 to 3 are listed by default. Order 5 appears only once
            // ShowReserveOrders is on.
            Assert.Equal(new[] { Order1, Order2, Order3 }, sessions.Select(s => (string)s["id"]));
            Assert.Equal("T1 Anna 2 True", $"{sessions[0]["tableName"]} {sessions[0]["waiter"]["name"]} {sessions[0]["numberOfCovers"]} {sessions[0]["isPayable"]}");
            Assert.Equal(new[] { Order1 }, SessionIds(new { requestorInfo = Waiter(1111), tableNames = new[] { "T1" } }));
            // No listed session is finished, and every one has a table, so both filters give
            // nothing.
            Assert.Empty(SessionIds(new { requestorInfo = Waiter(1111), isFinished = true }));
            Assert.Empty(SessionIds(new { requestorInfo = Waiter(1111), hasTable = false }));
            Assert.Equal("Ben", (string)Call("GetSession", new { sessionId = Order2 })["result"]["waiter"]["name"]);
        }

        [Fact]
        public void SessionsFollowTheWaiterAndReserveSettings()
        {
            // With FilterTables on, waiter 2222 sees only Order2.
            DojoPlugin.Default["FilterTables"] = true;
            Assert.Equal(new[] { Order2 }, SessionIds(new { requestorInfo = Waiter(2222) }));
            DojoPlugin.Default["ShowReserveOrders"] = true;
            Assert.Contains("00000000-0000-0000-0000-000000000005", SessionIds(new { requestorInfo = Waiter(1111) }));
            AssertError(Call("ListSessions", new { }), null, DojoPATResources.WaiterPinRequired);
        }

        [Fact]
        public void BillsCarryTheOrdersAmountsAndItems()
        {
            var bill = Call("GetBillItems", new { sessionId = Order1 })["result"];
            // Amounts are whole numbers in minor units. Order1 totals 2750, of which 250 is
            // already paid.
            Assert.Equal("2750 433 250 GBP", $"{bill["totalAmount"]} {bill["taxAmount"]} {bill["paidAmount"]} {bill["currency"]}");
            // Product, service and compound items each become bill lines. The compound item gives
            // two lines, one for each half.
            Assert.Equal(new[] { "Burger", "Cola", "Service charge", "Margherita half", "Pepperoni half" }, bill["items"].Select(i => (string)i["name"]));
            var burger = bill["items"][0];
            Assert.Equal("1200 Mains", $"{burger["amountPerItem"]} {burger["category"][0]}");
            var cheese = Assert.Single(burger["modifiers"]);
            Assert.Equal("Cheese 150 1", $"{cheese["name"]} {cheese["amountPerModifier"]} {cheese["quantity"]}");
            Assert.Equal(new[] { Order1 }, Call("ListBillItems", new { sessionIds = new[] { Order1 } })["result"].Select(b => (string)b["sessionId"]));
            // With the multiplier at 0, the same total of 2750 comes back as 27.
            DojoPlugin.Default["AmountMultiplier"] = 0;
            Assert.Equal(27, (int)Call("GetBillItems", new { sessionId = Order1 })["result"]["totalAmount"]);
        }

        [Fact]
        public void FullBillHasTheReceiptLinesOfTheSettings()
        {
            var logo = Path.GetTempFileName();
            File.WriteAllText(logo, "<svg/>");
            DojoPlugin.Default["LogoPath"] = logo;
            DojoPlugin.Default["MerchantName"] = "Bistro";
            DojoPlugin.Default["ReceiptHeaderLineText"] = "Welcome";
            DojoPlugin.Default["ReceiptFooterLineText"] = "Thanks";
            DojoPlugin.Default["ReceiptUrl"] = "https://example.com/";
            // This 35-character description is cut to 28 characters in the footer.
            DojoPlugin.Default["ReceiptUrlDescription"] = new string('d', 35);
            var fullBill = Call("GetFullBill", new { sessionId = Order2 })["result"];
            var header = fullBill["header"]["receiptLines"];
            var footer = fullBill["footer"]["receiptLines"];
            // Header lines come in the order logo, merchant name, header text, rule. The logo's
            // SVG file content is sent as is.
            Assert.Equal(new[] { "logo", "merchantName", "text", "horizontalLine" }, header.Select(l => (string)l["type"]));
            Assert.Equal("<svg/>", (string)header[0]["content"]["svgImage"]);
            Assert.Equal(new[] { "horizontalLine", "text", "url", "vatNumber" }, footer.Select(l => (string)l["type"]));
            Assert.Equal(new string('d', 28), (string)footer[2]["content"]["description"]);
            // The VAT number comes from the loaded restaurant data, not from the settings.
            Assert.Equal("GB123456789", (string)footer[3]["content"]["vatNumber"]);
            Assert.Equal(1000, (int)fullBill["billItems"]["totalAmount"]);
        }

        [Fact]
        public void UnknownNamesAndIdsAreRefused()
        {
            AssertError(Call("GetTable", new { name = "T9" }), "TableNoSuchTable", DojoPATResources.NoTable);
            AssertError(Call("GetSession", new { sessionId = Unknown }), "SessionNoSuchSession", DojoPATResources.NoSessionWithID);
            AssertError(Call("GetBillItems", new { sessionId = Unknown }), "BillNoSuchBill", DojoPATResources.NoSuchBill);
            AssertError(Call("LockSession", new { sessionId = Unknown }), "SessionNoSuchSession", DojoPATResources.NoSessionWithID);
            AssertError(Pay(Unknown, 100), "SessionNoSuchSession", DojoPATResources.NoSessionWithID);
        }

        [Fact]
        public void SessionsAreLockedAndUnlockedOnce()
        {
            // The lock answer echoes the session id. A second lock, or a second unlock, is refused
            // with its own code.
            Assert.Equal(Order2, (string)Call("LockSession", new { sessionId = Order2 })["result"]["sessionId"]);
            AssertError(Call("LockSession", new { sessionId = Order2 }), "SessionAlreadyLocked", DojoPATResources.SessionLocked);
            Assert.NotNull(Call("UnlockSession", new { sessionId = Order2 })["result"]);
            AssertError(Call("UnlockSession", new { sessionId = Order2 }), "SessionNotLocked", DojoPATResources.SessionNotLocked);
        }

        [Fact]
        public void TwoPartPaymentsAreRecordedAndCloseTheOrder()
        {
            // The two payments, 1000 and 1200 in minor units, become 10 and 12. The order stays
            // New after the first and is Closed only after the second, after which the session is
            // no longer payable. Each payment is preceded by its own LockSession call.
            var order = fixture.Restaurant.Orders.Single(o => o.Id == Guid.Parse(Order3));
            Call("LockSession", new { sessionId = Order3 });
            Assert.NotNull(Pay(Order3, 1000)["result"]);
            Assert.Equal(OrderStatus.New, order.Status);
            Call("LockSession", new { sessionId = Order3 });
            Assert.NotNull(Pay(Order3, 1200)["result"]);
            Assert.Equal(OrderStatus.Closed, order.Status);
            Assert.Equal(new[] { "10 Paid", "12 Paid" }, order.Payments.Select(p => $"{p.Sum:0} {p.Status}"));
            Assert.False((bool)Call("GetSession", new { sessionId = Order3 })["result"]["isPayable"]);
        }

        [Fact]
        public void PaymentsAreRefusedWhenNotLockedFinishedTooMuchOrRefusedByTheHost()
        {
            // Paying without a lock is refused before any amount check.
            AssertError(Pay(Order1, 100), "SessionNotLocked", DojoPATResources.SessionNotLocked);
            Call("LockSession", new { sessionId = Order1 });
            // Order1 has 2750 - 250 = 2500 left to pay, so 2600 is refused as too much.
            AssertError(Pay(Order1, 2600), "PaymentNotRecorded", DojoPATResources.PaidTooMuch);
            // With a 1.5 s processing timeout, a zero payment is refused with
            // NeedToCloseOrderScreen. Both a warning and an error are logged, and Printed waits
            // for the error line.
            DojoPlugin.Default["PaymentProcessingTimeout"] = 1500;
            AssertError(Pay(Order1, 0), "PaymentNotRecorded", DojoPATResources.NeedToCloseOrderScreen);
            var printed = Printed(DojoPATResources.PaymentError);
            Assert.Contains($"WARNING Dojo Pay at Table: {DojoPATResources.CloseOrderScreenWrn}", printed);
            Assert.Contains($"ERROR Dojo Pay at Table: {DojoPATResources.PaymentError}", printed);
            // The payment systems are removed only for this one payment and are put back before
            // any assertion. The payment is refused, yet by the end Order1 holds exactly one
            // DojoPAT payment item.
            var paymentSystems = fixture.Restaurant.PaymentSystems.ToList();
            fixture.Restaurant.PaymentSystems.Clear();
            Call("LockSession", new { sessionId = Order1 });
            var unprocessed = Pay(Order1, 100);
            fixture.Restaurant.PaymentSystems.AddRange(paymentSystems);
            AssertError(unprocessed, "PaymentNotRecorded", DojoPATResources.NeedToCloseOrderScreen);
            Assert.Single(fixture.Restaurant.Orders.Single(o => o.Id == Guid.Parse(Order1)).Payments, p => p.Type == "DojoPAT");
            // A closed order is refused as already recorded even while locked. It is unlocked at
            // the end, so the lock taken here is released again.
            Call("LockSession", new { sessionId = ClosedOrder });
            AssertError(Pay(ClosedOrder, 100), "PaymentAlreadyRecorded", DojoPATResources.SessionRecorded);
            Call("UnlockSession", new { sessionId = ClosedOrder });
        }

        [Fact]
        public void ErrorNotificationIsPrinted()
        {
            // ErrorNotification gives no answer, so Call returns null. The code and reason only
            // appear in the printed output.
            Assert.Null(Call("ErrorNotification", new { errorCode = "E42", errorReason = "terminal offline" }));
            Assert.Contains("ErrorNotificationRequest: E42 terminal offline", Printed("E42"));
        }
    }
}
