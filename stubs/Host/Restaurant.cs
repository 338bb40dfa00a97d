// Stand-in of the POS host program's data: a restaurant in memory, loaded from JSON, behind the host SDK's IOperationService.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Orders.Extensions;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;

namespace Host
{
    public record Table(string Name, int SeatingCapacity) : ITable;
    public record PaymentType(string Name, PaymentTypeKind Kind) : IPaymentType;
    public record ProductGroup(string Name, List<string> Products) : IProductGroup;
    public record PaymentItem(decimal Sum, PaymentStatus Status, string Type) : IPaymentItem;
    public record Guest : IGuest;
    public record EditSession : IEditSession;

    public record User(string Name, string Pin) : IUser, ICredentials
    {
        public Guid Id { get; } = Guid.NewGuid();
    }

    public record Product(string Name) : IProduct
    {
        public Guid Id { get; } = Guid.NewGuid();
        public string FullName => Name;
    }

    public record ModifierItem(Guid Id, bool Deleted, IProduct Product, decimal Amount, decimal Price) : IOrderModifierItem;
    public record ServiceItem(Guid Id, bool Deleted, decimal ResultSum, decimal TaxPercent, IProduct Product) : IOrderServiceItem;
    public record CompoundItem(Guid Id, bool Deleted, IOrderCompoundItemComponent PrimaryComponent,
        IOrderCompoundItemComponent SecondaryComponent) : IOrderCompoundItem;
    public record ProductItem(Guid Id, bool Deleted, decimal ResultSum, decimal TaxPercent, IProduct Product,
        IReadOnlyList<IOrderModifierItem> AssignedModifiers) : IOrderProductItem, IOrderCompoundItemComponent;

    public record Order(Guid Id, OrderStatus Status, bool IsBanquetOrder, decimal ResultSum, decimal ProcessedPaymentsSum,
        IUser Waiter, IReadOnlyList<ITable> Tables, IReadOnlyList<IGuest> Guests, DateTime OpenTime, DateTime? CloseTime,
        IReadOnlyList<IOrderRootItem> Items, IReadOnlyList<IPaymentItem> Payments) : IOrder;

    public class ModifierData
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public string Product { get; set; }
        public decimal Amount { get; set; } = 1;
        public decimal Price { get; set; }
        public bool Deleted { get; set; }
    }

    public class ItemData
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public string Product { get; set; }
        public bool Service { get; set; }
        public decimal ResultSum { get; set; }
        public decimal TaxPercent { get; set; }
        public bool Deleted { get; set; }
        public List<ModifierData> Modifiers { get; set; } = new();
        public ItemData Primary { get; set; }
        public ItemData Secondary { get; set; }
        public decimal Total => Primary == null ? ResultSum : Primary.Total + Secondary.Total;
    }

    public class OrderData
    {
        public Guid Id { get; set; }
        public string Waiter { get; set; }
        public List<string> Tables { get; set; } = new();
        public int Guests { get; set; }
        public DateTime OpenTime { get; set; }
        public DateTime? CloseTime { get; set; }
        public OrderStatus Status { get; set; }
        public bool Banquet { get; set; }
        public List<ItemData> Items { get; set; } = new();
        public List<PaymentItem> Payments { get; set; } = new();
    }

    public sealed class Restaurant : IOperationService, IRestaurant
    {
        private readonly Dictionary<string, Product> products = new();
        public string TaxId { get; set; }
        public List<Table> Tables { get; set; } = new();
        public List<User> Waiters { get; set; } = new();
        public List<PaymentType> PaymentTypes { get; set; } = new();
        public List<ProductGroup> Groups { get; set; } = new();
        public List<OrderData> Orders { get; set; } = new();
        public List<IExternalPaymentProcessor> PaymentSystems { get; } = new();

        public static Restaurant Load(string path) => JsonConvert.DeserializeObject<Restaurant>(File.ReadAllText(path));

        private Product ProductNamed(string name) => products.TryGetValue(name, out var product) ? product : products[name] = new Product(name);

        private OrderData Data(IOrder order) => Orders.Single(o => o.Id == order.Id);

        private ProductItem Item(ItemData i) => new ProductItem(i.Id, i.Deleted, i.ResultSum, i.TaxPercent, ProductNamed(i.Product),
            i.Modifiers.Select(m => new ModifierItem(m.Id, m.Deleted, ProductNamed(m.Product), m.Amount, m.Price)).ToList());

        private IOrderRootItem RootItem(ItemData i) => i.Primary != null
            ? new CompoundItem(i.Id, i.Deleted, Item(i.Primary), Item(i.Secondary))
            : i.Service ? new ServiceItem(i.Id, i.Deleted, i.ResultSum, i.TaxPercent, ProductNamed(i.Product)) : Item(i);

        private IOrder Snapshot(OrderData o) => new Order(o.Id, o.Status, o.Banquet,
            o.Items.Where(i => !i.Deleted).Sum(i => i.Total), o.Payments.Where(p => p.Status == PaymentStatus.Paid).Sum(p => p.Sum),
            Waiters.FirstOrDefault(w => w.Name == o.Waiter), Tables.Where(t => o.Tables.Contains(t.Name)).ToList(),
            Enumerable.Repeat<IGuest>(new Guest(), o.Guests).ToList(), o.OpenTime, o.CloseTime,
            o.Items.Select(RootItem).ToList(), o.Payments.ToList());

        public IReadOnlyList<IOrder> GetOrders(bool onlyOpened, bool withPrecheckOrders) => Orders
            .Where(o => !(onlyOpened && o.Status == OrderStatus.Closed) && (withPrecheckOrders || o.Status != OrderStatus.Bill))
            .Select(Snapshot).ToList();

        public IOrder TryGetOrderById(Guid orderId) => Orders.Where(o => o.Id == orderId).Select(Snapshot).FirstOrDefault();

        public IUser GetUser(ICredentials credentials) => (User)credentials;

        public ICredentials AuthenticateByPin(string pin)
            => Waiters.FirstOrDefault(w => w.Pin == pin) ?? throw new AuthenticationException($"No user has PIN {pin}");

        public IReadOnlyList<ITable> GetTables() => Tables;

        public IReadOnlyList<IPaymentType> GetPaymentTypes() => PaymentTypes;

        public IReadOnlyList<IProductGroup> GetProductGroups() => Groups;

        public IReadOnlyList<IProduct> GetChildProductsByProductGroup(IProductGroup productGroup)
            => ((ProductGroup)productGroup).Products.Select(ProductNamed).ToList();

        public IRestaurant GetHostRestaurant() => this;

        public void ExecuteContinuousOperation(Action<IOperationService> operation) => operation(this);

        public IEditSession CreateEditSession() => new EditSession();

        public IPaymentItem AddExternalPaymentItem(decimal sum, bool isProcessed, ExternalPaymentItemAdditionalData additionalData,
            string comment, IPaymentType paymentType, IOrder order, ICredentials credentials)
        {
            var data = Data(order);
            if (sum <= 0 || data.Status == OrderStatus.Closed)
                throw new InvalidOperationException($"A payment of {sum} can't be added to order {order.Id} ({data.Status})");
            var item = new PaymentItem(sum, isProcessed ? PaymentStatus.Paid : PaymentStatus.New, paymentType.Name);
            data.Payments.Add(item);
            return item;
        }

        public void ProcessPrepay(IOrder order, IPaymentItem paymentItem, ICredentials credentials)
        {
            var item = (PaymentItem)paymentItem;
            if (!PaymentSystems.Any(p => p.PaymentSystemKey == item.Type))
                throw new InvalidOperationException($"No payment system is registered for {item.Type}");
            var payments = Data(order).Payments;
            payments[payments.IndexOf(item)] = item with { Status = PaymentStatus.Paid };
        }

        public void PayOrder(IOrder order, bool printCheque, ICredentials credentials)
        {
            var data = Data(order);
            data.Status = OrderStatus.Closed;
            data.CloseTime = DateTime.Now;
            Console.WriteLine($"Order {order.Id} is paid and closed");
        }

        public void AddWarningMessage(string message, string header, TimeSpan duration) => Console.WriteLine($"WARNING {header}: {message}");

        public void AddErrorMessage(string message, string header, TimeSpan duration) => Console.WriteLine($"ERROR {header}: {message}");

        public void RegisterPaymentSystem(IExternalPaymentProcessor paymentSystem) => PaymentSystems.Add(paymentSystem);
    }
}
