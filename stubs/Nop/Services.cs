// Stand-in for the shop platform's services (Nop.Services), which no package registry serves.
// Written from the plugin's calls, with the plain behaviour its jobs need: settings and locale texts
// in plain files under App_Data, orders in App_Data/Orders.json, the rest in memory.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Web.Routing;
using System.Web.Script.Serialization;
using Nop.Core;
using Nop.Core.Configuration;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Infrastructure;
using Nop.Core.Plugins;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Orders;
using Nop.Services.Payments;

namespace Nop.Services
{
    /// <summary>
    /// A JSON file under App_Data, read and written whole.
    /// </summary>
    internal static class JsonFile
    {
        private static readonly object sync = new object();
        public static readonly JavaScriptSerializer Serializer = new JavaScriptSerializer();

        public static T Update<T>(string name, Action<T> change) where T : new()
        {
            lock (sync)
            {
                var path = CommonHelper.MapPath("~/App_Data/" + name);
                var data = File.Exists(path) ? Serializer.Deserialize<T>(File.ReadAllText(path)) : new T();
                if (change != null)
                {
                    change(data);
                    System.IO.Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.WriteAllText(path, Serializer.Serialize(data));
                }
                return data;
            }
        }
    }
}

namespace Nop.Services.Configuration
{
    public interface ISettingService
    {
        T LoadSetting<T>() where T : ISettings, new();
        object LoadSetting(Type type);
        void SaveSetting<T>(T settings) where T : ISettings, new();
        void DeleteSetting<T>() where T : ISettings, new();
    }

    /// <summary>
    /// Stores each property of a settings class as an invariant string under
    /// "ClassName.PropertyName" in Settings.json (a list of strings joined by commas), so a null
    /// string reads back as an empty one.
    /// </summary>
    public class SettingService : ISettingService
    {
        public T LoadSetting<T>() where T : ISettings, new()
        {
            return (T)LoadSetting(typeof(T));
        }

        /// <summary>
        /// Keys match exactly here, and a stored value that its property's converter can't take
        /// throws, unlike the platform's service, which keeps settings per store, matches keys
        /// case-insensitively and skips a value it can't convert.
        /// </summary>
        public object LoadSetting(Type type)
        {
            var settings = Activator.CreateInstance(type);
            var stored = JsonFile.Update<Dictionary<string, string>>("Settings.json", null);
            string value;
            foreach (var property in type.GetProperties().Where(p => p.CanWrite))
                if (stored.TryGetValue(type.Name + "." + property.Name, out value))
                    property.SetValue(settings, property.PropertyType == typeof(List<string>)
                        ? value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList()
                        : TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(value));
            return settings;
        }

        public void SaveSetting<T>(T settings) where T : ISettings, new()
        {
            JsonFile.Update<Dictionary<string, string>>("Settings.json", stored =>
            {
                foreach (var property in typeof(T).GetProperties().Where(p => p.CanRead))
                {
                    var value = property.GetValue(settings);
                    stored[typeof(T).Name + "." + property.Name] = value is List<string>
                        ? string.Join(",", (List<string>)value)
                        : TypeDescriptor.GetConverter(property.PropertyType).ConvertToInvariantString(value);
                }
            });
        }

        public void DeleteSetting<T>() where T : ISettings, new()
        {
            JsonFile.Update<Dictionary<string, string>>("Settings.json", stored =>
            {
                foreach (var key in stored.Keys.Where(k => k.StartsWith(typeof(T).Name + ".")).ToList())
                    stored.Remove(key);
            });
        }
    }
}

namespace Nop.Services.Localization
{
    public interface ILocalizationService
    {
        /// <summary>
        /// The text of a key, or the key itself where it has none.
        /// </summary>
        string GetResource(string resourceKey);
        void AddOrUpdateResource(string resourceKey, string resourceValue);
    }

    /// <summary>
    /// Locale texts of the shop's one language, kept in Locales.json.
    /// </summary>
    public class LocalizationService : ILocalizationService
    {
        /// <summary>
        /// The key is matched case-sensitively and the working language is ignored, where the
        /// platform's service trims and lowercases the key and looks it up for the current
        /// language.
        /// </summary>
        public string GetResource(string resourceKey)
        {
            string value;
            return JsonFile.Update<Dictionary<string, string>>("Locales.json", null).TryGetValue(resourceKey, out value) ? value : resourceKey;
        }

        public void AddOrUpdateResource(string resourceKey, string resourceValue)
        {
            JsonFile.Update<Dictionary<string, string>>("Locales.json", texts => texts[resourceKey] = resourceValue);
        }
    }

    public interface ILanguageService
    {
        Language GetLanguageById(int languageId);
    }

    public class LanguageService : ILanguageService
    {
        public Language GetLanguageById(int languageId)
        {
            return ShopData.Language != null && ShopData.Language.Id == languageId ? ShopData.Language : null;
        }
    }

    public static class LocalizationExtensions
    {
        public static void AddOrUpdatePluginLocaleResource(this BasePlugin plugin, string resourceName, string resourceValue)
        {
            EngineContext.Current.Resolve<ILocalizationService>().AddOrUpdateResource(resourceName, resourceValue);
        }

        /// <summary>
        /// The text of "Enums.{type}.{value}", else the value's name.
        /// </summary>
        public static string GetLocalizedEnum<T>(this T enumValue, ILocalizationService localizationService, IWorkContext workContext) where T : struct
        {
            var key = "Enums." + typeof(T) + "." + enumValue;
            var text = localizationService.GetResource(key);
            // With no text found this gives the bare name, such as "NotSupported", where the
            // platform splits it into words ("Not Supported"). This stub also doesn't check that T
            // is an enum, which the platform does by throwing an ArgumentException.
            return text == key ? enumValue.ToString() : text;
        }
    }
}

namespace Nop.Services.Directory
{
    public interface ICurrencyService
    {
        decimal ConvertCurrency(decimal amount, decimal exchangeRate);
    }

    public class CurrencyService : ICurrencyService
    {
        public decimal ConvertCurrency(decimal amount, decimal exchangeRate)
        {
            return amount * exchangeRate;
        }
    }
}

namespace Nop.Services.Logging
{
    public interface ILogger
    {
        void Information(string message);
    }

    /// <summary>
    /// Appends to App_Data/Log.txt.
    /// </summary>
    public class Logger : ILogger
    {
        public void Information(string message)
        {
            var path = CommonHelper.MapPath("~/App_Data/Log.txt");
            System.IO.Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.AppendAllText(path, DateTime.UtcNow.ToString("u") + " " + message + Environment.NewLine);
        }
    }
}

namespace Nop.Services.Common
{
    public interface IGenericAttributeService
    {
        void SaveAttribute<TPropType>(BaseEntity entity, string key, TPropType value, int storeId = 0);
        TPropType GetAttribute<TPropType>(BaseEntity entity, string key, int storeId = 0);
    }

    public class GenericAttributeService : IGenericAttributeService
    {
        private static readonly ConcurrentDictionary<string, object> attributes = new ConcurrentDictionary<string, object>();

        private static string Key(BaseEntity entity, string key, int storeId)
        {
            return entity.GetType().Name + "/" + entity.Id + "/" + key + "/" + storeId;
        }

        public void SaveAttribute<TPropType>(BaseEntity entity, string key, TPropType value, int storeId = 0)
        {
            attributes[Key(entity, key, storeId)] = value;
        }

        public TPropType GetAttribute<TPropType>(BaseEntity entity, string key, int storeId = 0)
        {
            object value;
            // Values are kept as objects and cast, so reading one back as another type throws
            // InvalidCastException. The platform stores values as strings and converts them on
            // read.
            return attributes.TryGetValue(Key(entity, key, storeId), out value) ? (TPropType)value : default(TPropType);
        }
    }
}

namespace Nop.Services.Catalog
{
    public interface IPriceCalculationService
    {
    }

    public class PriceCalculationService : IPriceCalculationService
    {
    }
}

namespace Nop.Services.Tax
{
    public interface ITaxService
    {
    }

    public class TaxService : ITaxService
    {
    }
}

namespace Nop.Services.Orders
{
    public interface IOrderService
    {
        Order GetOrderById(int orderId);
        Order GetOrderByAuthorizationTransactionIdAndPaymentMethod(string authorizationTransactionId, string paymentMethodSystemName);
        void InsertOrder(Order order);
        void UpdateOrder(Order order);
    }

    /// <summary>
    /// Orders kept in App_Data/Orders.json; each lookup reads a fresh copy.
    /// </summary>
    public class OrderService : IOrderService
    {
        private static List<Order> Orders(Action<List<Order>> change = null)
        {
            return JsonFile.Update("Orders.json", change);
        }

        public Order GetOrderById(int orderId)
        {
            return Orders().FirstOrDefault(o => o.Id == orderId);
        }

        public Order GetOrderByAuthorizationTransactionIdAndPaymentMethod(string authorizationTransactionId, string paymentMethodSystemName)
        {
            return Orders().FirstOrDefault(o => o.AuthorizationTransactionId == authorizationTransactionId && o.PaymentMethodSystemName == paymentMethodSystemName);
        }

        public void InsertOrder(Order order)
        {
            Orders(orders =>
            {
                order.Id = orders.Count == 0 ? 1 : orders.Max(o => o.Id) + 1;
                orders.Add(order);
            });
        }

        public void UpdateOrder(Order order)
        {
            Orders(orders => orders[orders.FindIndex(o => o.Id == order.Id)] = order);
        }
    }

    public class PlaceOrderResult
    {
        public IList<string> Errors { get; } = new List<string>();
        public Order PlacedOrder { get; set; }
    }

    public interface IOrderProcessingService
    {
        bool CanMarkOrderAsPaid(Order order);
        void MarkOrderAsPaid(Order order);
        PlaceOrderResult PlaceOrder(ProcessPaymentRequest processPaymentRequest);
    }

    public class OrderProcessingService : IOrderProcessingService
    {
        private readonly IOrderService orderService;
        private readonly IPaymentService paymentService;
        private readonly IWorkContext workContext;

        public OrderProcessingService(IOrderService orderService, IPaymentService paymentService, IWorkContext workContext)
        {
            this.orderService = orderService;
            this.paymentService = paymentService;
            this.workContext = workContext;
        }

        /// <summary>
        /// Only an already paid order is refused here, while the platform also refuses cancelled
        /// orders and refunded or voided payments.
        /// </summary>
        public bool CanMarkOrderAsPaid(Order order)
        {
            return order.PaymentStatus != PaymentStatus.Paid;
        }

        /// <summary>
        /// Unlike the platform, this doesn't check CanMarkOrderAsPaid and throw first, so a paid
        /// order is stamped again with a new PaidDateUtc.
        /// </summary>
        public void MarkOrderAsPaid(Order order)
        {
            order.PaymentStatus = PaymentStatus.Paid;
            order.PaidDateUtc = DateTime.UtcNow;
            order.OrderStatus = OrderStatus.Processing;
            orderService.UpdateOrder(order);
        }

        /// <summary>
        /// Processes the payment with the request's method and, with no errors, stores the order
        /// of the customer's cart and empties the cart.
        /// </summary>
        public PlaceOrderResult PlaceOrder(ProcessPaymentRequest processPaymentRequest)
        {
            var result = new PlaceOrderResult();
            ProcessPaymentResult paymentResult;
            try
            {
                paymentResult = paymentService.ProcessPayment(processPaymentRequest);
            }
            catch (Exception e)
            {
                result.Errors.Add(e.Message);
                return result;
            }
            foreach (var error in paymentResult.Errors)
                result.Errors.Add(error);
            if (result.Errors.Any())
                return result;
            var order = new Order
            {
                CustomerId = processPaymentRequest.CustomerId,
                OrderStatus = paymentResult.NewPaymentStatus == PaymentStatus.Paid ? OrderStatus.Processing : OrderStatus.Pending,
                PaymentStatus = paymentResult.NewPaymentStatus,
                PaymentMethodSystemName = processPaymentRequest.PaymentMethodSystemName,
                AuthorizationTransactionId = paymentResult.AuthorizationTransactionId,
                AuthorizationTransactionCode = paymentResult.AuthorizationTransactionCode,
                OrderTotal = processPaymentRequest.OrderTotal,
                CustomerCurrencyCode = workContext.WorkingCurrency.CurrencyCode,
                CurrencyRate = workContext.WorkingCurrency.Rate,
                CustomerLanguageId = workContext.WorkingLanguage.Id,
                CreatedOnUtc = DateTime.UtcNow
            };
            orderService.InsertOrder(order);
            ShopData.Customers.First(c => c.Id == processPaymentRequest.CustomerId).ShoppingCartItems.Clear();
            result.PlacedOrder = order;
            return result;
        }
    }

    public interface IOrderTotalCalculationService
    {
        decimal? GetShoppingCartTotal(IList<ShoppingCartItem> cart, bool? useRewardPoints = null, bool usePaymentMethodAdditionalFee = true);
    }

    /// <summary>
    /// The cart's items, plus the fee of the current customer's selected payment method.
    /// </summary>
    public class OrderTotalCalculationService : IOrderTotalCalculationService
    {
        private readonly IWorkContext workContext;
        private readonly IGenericAttributeService genericAttributeService;
        private readonly IStoreContext storeContext;

        public OrderTotalCalculationService(IWorkContext workContext, IGenericAttributeService genericAttributeService, IStoreContext storeContext)
        {
            this.workContext = workContext;
            this.genericAttributeService = genericAttributeService;
            this.storeContext = storeContext;
        }

        public decimal? GetShoppingCartTotal(IList<ShoppingCartItem> cart, bool? useRewardPoints = null, bool usePaymentMethodAdditionalFee = true)
        {
            var total = cart.Sum(i => i.UnitPrice * i.Quantity);
            if (usePaymentMethodAdditionalFee)
            {
                var systemName = genericAttributeService.GetAttribute<string>(workContext.CurrentCustomer,
                    SystemCustomerAttributeNames.SelectedPaymentMethod, storeContext.CurrentStore.Id);
                total += EngineContext.Current.Resolve<IPaymentService>().GetAdditionalHandlingFee(cart, systemName);
            }
            return total;
        }
    }

    public interface ICheckoutAttributeParser
    {
    }

    public class CheckoutAttributeParser : ICheckoutAttributeParser
    {
    }
}

namespace Nop.Services.Payments
{
    public enum PaymentMethodType
    {
        Standard = 10,
        Redirection = 15
    }

    public enum RecurringPaymentType
    {
        NotSupported = 0
    }

    public class ProcessPaymentRequest
    {
        public int StoreId { get; set; }
        public int CustomerId { get; set; }
        public decimal OrderTotal { get; set; }
        public string PaymentMethodSystemName { get; set; }
        public Dictionary<string, object> CustomValues { get; } = new Dictionary<string, object>();
    }

    public class PostProcessPaymentRequest
    {
        public Order Order { get; set; }
    }

    public abstract class PaymentResult
    {
        public IList<string> Errors { get; } = new List<string>();

        public bool Success
        {
            get { return Errors.Count == 0; }
        }

        public void AddError(string error)
        {
            Errors.Add(error);
        }
    }

    public class ProcessPaymentResult : PaymentResult
    {
        public PaymentStatus NewPaymentStatus { get; set; }
        public string AuthorizationTransactionId { get; set; }
        public string AuthorizationTransactionCode { get; set; }
    }

    public class CapturePaymentRequest { }
    public class CapturePaymentResult : PaymentResult { }
    public class RefundPaymentRequest { }
    public class RefundPaymentResult : PaymentResult { }
    public class VoidPaymentRequest { }
    public class VoidPaymentResult : PaymentResult { }
    public class CancelRecurringPaymentRequest { }
    public class CancelRecurringPaymentResult : PaymentResult { }

    public interface IPaymentMethod : IPlugin
    {
        ProcessPaymentResult ProcessPayment(ProcessPaymentRequest processPaymentRequest);
        void PostProcessPayment(PostProcessPaymentRequest postProcessPaymentRequest);
        bool CanRePostProcessPayment(Order order);
        decimal GetAdditionalHandlingFee(IList<ShoppingCartItem> cart);
        CapturePaymentResult Capture(CapturePaymentRequest capturePaymentRequest);
        RefundPaymentResult Refund(RefundPaymentRequest refundPaymentRequest);
        VoidPaymentResult Void(VoidPaymentRequest voidPaymentRequest);
        ProcessPaymentResult ProcessRecurringPayment(ProcessPaymentRequest processPaymentRequest);
        CancelRecurringPaymentResult CancelRecurringPayment(CancelRecurringPaymentRequest cancelPaymentRequest);
        void GetConfigurationRoute(out string actionName, out string controllerName, out RouteValueDictionary routeValues);
        void GetPaymentInfoRoute(out string actionName, out string controllerName, out RouteValueDictionary routeValues);
        Type GetControllerType();
        PaymentMethodType PaymentMethodType { get; }
        bool SkipPaymentInfo { get; }
        string PaymentMethodDescription { get; }
    }

    public static class PaymentExtensions
    {
        /// <summary>
        /// The fee as it is, or as a percentage of the cart total without payment fee.
        /// </summary>
        public static decimal CalculateAdditionalFee(this IPaymentMethod paymentMethod, IOrderTotalCalculationService orderTotalCalculationService,
            IList<ShoppingCartItem> cart, decimal fee, bool usePercentage)
        {
            if (!usePercentage)
                return fee;
            var total = orderTotalCalculationService.GetShoppingCartTotal(cart, usePaymentMethodAdditionalFee: false) ?? 0;
            return Math.Round(total * fee / 100, 2);
        }
    }

    public interface IPaymentService
    {
        IList<IPaymentMethod> LoadActivePaymentMethods(Customer customer = null, int storeId = 0, int filterByCountryId = 0);
        IPaymentMethod LoadPaymentMethodBySystemName(string systemName);
        decimal GetAdditionalHandlingFee(IList<ShoppingCartItem> cart, string paymentMethodSystemName);
        ProcessPaymentResult ProcessPayment(ProcessPaymentRequest processPaymentRequest);
        void PostProcessPayment(PostProcessPaymentRequest postProcessPaymentRequest);
        bool CanRePostProcessPayment(Order order);
    }

    /// <summary>
    /// Active methods are the installed payment plugins named in
    /// PaymentSettings.ActivePaymentMethodSystemNames; the rest hands on to the order's method.
    /// </summary>
    public class PaymentService : IPaymentService
    {
        private readonly PaymentSettings paymentSettings;
        private readonly IPluginFinder pluginFinder;

        /// <summary>
        /// settingService and shoppingCartSettings are taken and dropped, while the platform's
        /// service uses the cart settings to round the handling fee.
        /// </summary>
        public PaymentService(PaymentSettings paymentSettings, IPluginFinder pluginFinder, ISettingService settingService,
            ShoppingCartSettings shoppingCartSettings)
        {
            this.paymentSettings = paymentSettings;
            this.pluginFinder = pluginFinder;
        }

        /// <summary>
        /// The customer, store and country arguments are ignored, so every active installed method
        /// is offered, where the platform filters by store, customer and country restrictions.
        /// </summary>
        public virtual IList<IPaymentMethod> LoadActivePaymentMethods(Customer customer = null, int storeId = 0, int filterByCountryId = 0)
        {
            return pluginFinder.GetPlugins<IPaymentMethod>()
                .Where(m => paymentSettings.ActivePaymentMethodSystemNames.Contains(m.PluginDescriptor.SystemName, StringComparer.OrdinalIgnoreCase))
                .ToList();
        }

        public virtual IPaymentMethod LoadPaymentMethodBySystemName(string systemName)
        {
            var descriptor = pluginFinder.GetPluginDescriptorBySystemName(systemName ?? "");
            return descriptor != null && typeof(IPaymentMethod).IsAssignableFrom(descriptor.PluginType) ? descriptor.Instance<IPaymentMethod>() : null;
        }

        public virtual decimal GetAdditionalHandlingFee(IList<ShoppingCartItem> cart, string paymentMethodSystemName)
        {
            var paymentMethod = LoadPaymentMethodBySystemName(paymentMethodSystemName);
            // A negative fee passes through unchanged here, while the platform turns it into zero.
            return paymentMethod == null ? 0 : paymentMethod.GetAdditionalHandlingFee(cart);
        }

        private IPaymentMethod LoadPaymentMethodOrThrow(string systemName)
        {
            var paymentMethod = LoadPaymentMethodBySystemName(systemName);
            // The platform throws a NopException with this message, not an
            // InvalidOperationException.
            if (paymentMethod == null)
                throw new InvalidOperationException("Payment method couldn't be loaded");
            return paymentMethod;
        }

        public virtual ProcessPaymentResult ProcessPayment(ProcessPaymentRequest processPaymentRequest)
        {
            // The method is always called here, even for a zero OrderTotal. For a zero total the
            // platform returns a Paid result without calling the method.
            return LoadPaymentMethodOrThrow(processPaymentRequest.PaymentMethodSystemName).ProcessPayment(processPaymentRequest);
        }

        public virtual void PostProcessPayment(PostProcessPaymentRequest postProcessPaymentRequest)
        {
            LoadPaymentMethodOrThrow(postProcessPaymentRequest.Order.PaymentMethodSystemName).PostProcessPayment(postProcessPaymentRequest);
        }

        public virtual bool CanRePostProcessPayment(Order order)
        {
            // The decision is left wholly to the method here. The platform first requires
            // re-posting to be allowed in its payment settings, a redirection method, and an order
            // that is pending and not cancelled.
            var paymentMethod = LoadPaymentMethodBySystemName(order.PaymentMethodSystemName);
            return paymentMethod != null && paymentMethod.CanRePostProcessPayment(order);
        }
    }
}
