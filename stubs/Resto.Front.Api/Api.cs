// Stand-in of the POS host's plug-in SDK: only the types and members that the plug-in and the host stand-in call.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    public static class PluginContext
    {
        public static IOperationService Operations { get; set; }
        public static ILog Log { get; set; }
    }

    public interface IFrontPlugin : IDisposable { }

    public interface IExternalPaymentProcessor
    {
        string PaymentSystemKey { get; }
        string PaymentSystemName { get; }
    }

    public interface ILog
    {
        void Error(string message);
        void Error(string message, Exception exception);
        void Warn(string message);
        void WarnFormat(string format, params object[] args);
    }

    public interface IOperationService
    {
        IReadOnlyList<IOrder> GetOrders(bool onlyOpened, bool withPrecheckOrders);
        IOrder TryGetOrderById(Guid orderId);
        IUser GetUser(ICredentials credentials);
        ICredentials AuthenticateByPin(string pin);
        IReadOnlyList<ITable> GetTables();
        IReadOnlyList<IPaymentType> GetPaymentTypes();
        IReadOnlyList<IProductGroup> GetProductGroups();
        IReadOnlyList<IProduct> GetChildProductsByProductGroup(IProductGroup productGroup);
        IRestaurant GetHostRestaurant();
        void ExecuteContinuousOperation(Action<IOperationService> operation);
        IEditSession CreateEditSession();
        IPaymentItem AddExternalPaymentItem(decimal sum, bool isProcessed, ExternalPaymentItemAdditionalData additionalData,
            string comment, IPaymentType paymentType, IOrder order, ICredentials credentials);
        void ProcessPrepay(IOrder order, IPaymentItem paymentItem, ICredentials credentials);
        void PayOrder(IOrder order, bool printCheque, ICredentials credentials);
        void AddWarningMessage(string message, string header, TimeSpan duration);
        void AddErrorMessage(string message, string header, TimeSpan duration);
        void RegisterPaymentSystem(IExternalPaymentProcessor paymentSystem);
    }
}

namespace Resto.Front.Api.Extensions
{
    public static class OperationServiceExtensions
    {
        public static IOrder GetOrderById(this IOperationService operations, Guid orderId)
            => operations.TryGetOrderById(orderId) ?? throw new KeyNotFoundException($"No order {orderId}");
    }
}

namespace Resto.Front.Api.UI
{
    public interface IEditSession { }
}

namespace Resto.Front.Api.Exceptions
{
    public class AuthenticationException : Exception
    {
        public AuthenticationException(string message) : base(message) { }
    }
}

namespace Resto.Front.Api.Data.Common
{
    public interface IRestaurant
    {
        string TaxId { get; }
    }
}

namespace Resto.Front.Api.Data.View
{
    public interface IGuest { }
}

namespace Resto.Front.Api.Data.Security
{
    public interface ICredentials { }

    public interface IUser
    {
        Guid Id { get; }
        string Name { get; }
    }
}

namespace Resto.Front.Api.Data.Organization.Sections
{
    public interface ITable
    {
        string Name { get; }
        int SeatingCapacity { get; }
    }
}

namespace Resto.Front.Api.Data.Assortment
{
    public interface IProduct
    {
        Guid Id { get; }
        string Name { get; }
        string FullName { get; }
    }

    public interface IProductGroup
    {
        string Name { get; }
    }
}

namespace Resto.Front.Api.Data.Payments
{
    public enum PaymentTypeKind { Cash, External }

    public enum PaymentStatus { New, Paid }

    public interface IPaymentType
    {
        string Name { get; }
        PaymentTypeKind Kind { get; }
    }

    public interface IPaymentItem
    {
        decimal Sum { get; }
        PaymentStatus Status { get; }
    }

    public class ExternalPaymentItemAdditionalData
    {
        public string CustomData { get; set; }
    }
}

namespace Resto.Front.Api.Data.Orders.Extensions
{
    public enum OrderStatus { New, Bill, Closed }
}

namespace Resto.Front.Api.Data.Orders
{
    using Resto.Front.Api.Data.Orders.Extensions;
    using Resto.Front.Api.Data.View;

    public interface IOrder
    {
        Guid Id { get; }
        OrderStatus Status { get; }
        bool IsBanquetOrder { get; }
        decimal ResultSum { get; }
        decimal ProcessedPaymentsSum { get; }
        IUser Waiter { get; }
        IReadOnlyList<ITable> Tables { get; }
        IReadOnlyList<IGuest> Guests { get; }
        DateTime OpenTime { get; }
        DateTime? CloseTime { get; }
        IReadOnlyList<IOrderRootItem> Items { get; }
        IReadOnlyList<IPaymentItem> Payments { get; }
    }

    public interface IOrderRootItem
    {
        Guid Id { get; }
        bool Deleted { get; }
    }

    public interface IOrderProductItem : IOrderRootItem
    {
        IProduct Product { get; }
        IReadOnlyList<IOrderModifierItem> AssignedModifiers { get; }
    }

    public interface IOrderServiceItem : IOrderRootItem { }

    public interface IOrderCompoundItemComponent { }

    public interface IOrderCompoundItem : IOrderRootItem
    {
        IOrderCompoundItemComponent PrimaryComponent { get; }
        IOrderCompoundItemComponent SecondaryComponent { get; }
    }

    public interface IOrderModifierItem
    {
        Guid Id { get; }
        bool Deleted { get; }
        IProduct Product { get; }
        decimal Amount { get; }
        decimal Price { get; }
    }
}
