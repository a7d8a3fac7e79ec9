// Stand-in for the shop platform's domain types (Nop.Core), which no package registry serves.
// Only the members that the plugin and the example shop use, written from those callers.
using System;
using System.Collections.Generic;
using Nop.Core.Configuration;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Stores;

namespace Nop.Core
{
    [Serializable]
    public abstract class BaseEntity
    {
        public int Id { get; set; }
    }

    public interface IWorkContext
    {
        Customer CurrentCustomer { get; }
        Customer OriginalCustomerIfImpersonated { get; }
        Currency WorkingCurrency { get; }
        Language WorkingLanguage { get; }
    }

    public interface IStoreContext
    {
        Store CurrentStore { get; }
    }

    public interface IWebHelper
    {
        string GetStoreLocation(bool useSsl);
        string GetThisPageUrl(bool includeQueryString);
        bool IsRequestBeingRedirected { get; }
        bool IsPostBeingDone { get; }
    }

    /// <summary>
    /// The shop's data, held in memory and seeded by the shop program at start.
    /// </summary>
    public static class ShopData
    {
        public static Store Store { get; set; }
        public static Currency Currency { get; set; }
        public static Language Language { get; set; }
        public static List<Customer> Customers { get; } = new List<Customer>();
    }
}

namespace Nop.Core.Configuration
{
    /// <summary>
    /// Marks a settings class, stored by its property names.
    /// </summary>
    public interface ISettings
    {
    }

    public class NopConfig
    {
    }
}

namespace Nop.Core.Domain.Stores
{
    public class Store : BaseEntity
    {
    }
}

namespace Nop.Core.Domain.Directory
{
    public class Currency : BaseEntity
    {
        public string CurrencyCode { get; set; }
        public decimal Rate { get; set; }
    }

    public class CurrencySettings : ISettings
    {
    }
}

namespace Nop.Core.Domain.Localization
{
    public class Language : BaseEntity
    {
        public string LanguageCulture { get; set; }
    }
}

namespace Nop.Core.Domain.Customers
{
    /// <summary>
    /// IsAdmin is a plain flag in this stub. The platform's Customer has no such property; being an
    /// admin comes from the customer's roles, checked through an IsAdmin extension method.
    /// </summary>
    public class Customer : BaseEntity
    {
        public string Username { get; set; }
        public bool IsAdmin { get; set; }
        public List<ShoppingCartItem> ShoppingCartItems { get; } = new List<ShoppingCartItem>();
    }

    public static class SystemCustomerAttributeNames
    {
        public const string SelectedPaymentMethod = "SelectedPaymentMethod";
    }
}

namespace Nop.Core.Domain.Orders
{
    public enum ShoppingCartType
    {
        ShoppingCart = 1
    }

    /// <summary>
    /// This stub's cart item carries its own ProductName and UnitPrice. The platform's item refers
    /// to a product by ProductId instead.
    /// </summary>
    public class ShoppingCartItem : BaseEntity
    {
        public ShoppingCartType ShoppingCartType { get; set; }
        public string ProductName { get; set; }
        public decimal UnitPrice { get; set; }
        public int Quantity { get; set; }
    }

    public class ShoppingCartSettings : ISettings
    {
    }

    public enum OrderStatus
    {
        Pending = 10,
        Processing = 20
    }

    public class Order : BaseEntity
    {
        public int CustomerId { get; set; }
        public OrderStatus OrderStatus { get; set; }
        public Nop.Core.Domain.Payments.PaymentStatus PaymentStatus { get; set; }
        public string PaymentMethodSystemName { get; set; }
        public string AuthorizationTransactionId { get; set; }
        public string AuthorizationTransactionCode { get; set; }
        public decimal OrderTotal { get; set; }
        public string CustomerCurrencyCode { get; set; }
        public decimal CurrencyRate { get; set; }
        public int CustomerLanguageId { get; set; }
        public DateTime CreatedOnUtc { get; set; }
        public DateTime? PaidDateUtc { get; set; }
        public List<OrderNote> OrderNotes { get; set; } = new List<OrderNote>();
    }

    public class OrderNote
    {
        public string Note { get; set; }
        public bool DisplayToCustomer { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }
}

namespace Nop.Core.Domain.Payments
{
    public enum PaymentStatus
    {
        Pending = 10,
        Authorized = 20,
        Paid = 30,
        Refunded = 40,
        Voided = 50
    }

    public class PaymentSettings : ISettings
    {
        public List<string> ActivePaymentMethodSystemNames { get; set; } = new List<string>();
    }
}
