/*
 * Starts the example shop's ASP.NET application and holds its three MVC controllers.
 * Application_Start seeds the in-memory ShopData with one store, currency and language, an admin
 * and a shopper whose cart is filled. It then builds the engine's container and, when no settings
 * file exists yet, saves payment settings with every found plugin active. Finally it makes
 * controllers come from the container and maps routes. Application_EndRequest ends each request's
 * container scope. HomeController shows and refills the current customer's cart. AdminController
 * installs, activates and configures plugins and starts impersonation. CheckoutController leads
 * from the payment method choice through payment info and confirmation to the placed order.
 */
using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Stores;
using Nop.Core.Infrastructure;
using Nop.Core.Plugins;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc;
using Nop.Web.Framework.Mvc.Routes;

namespace Shop
{
    /// <summary>
    /// The shop's start: seed data, the engine's container, controllers from it, and the routes of
    /// the plugins beside the shop's own pages.
    /// </summary>
    public class ShopApplication : HttpApplication
    {
        protected void Application_Start()
        {
            // ShopData must be seeded before any request, because WorkContext and StoreContext
            // read the current customer, store, currency and language straight from it.
            ShopData.Store = new Store { Id = 1 };
            ShopData.Currency = new Currency { Id = 1, CurrencyCode = "CHF", Rate = 1 };
            ShopData.Language = new Language { Id = 1, LanguageCulture = "en-US" };
            // Insertion order matters: Impersonate and WorkContext pick the first admin and the
            // first non-admin by position in this list.
            ShopData.Customers.Add(new Customer { Id = 1, Username = "admin", IsAdmin = true });
            ShopData.Customers.Add(new Customer { Id = 2, Username = "shopper" });
            // Index 1 is the second customer added, the shopper with Id 2. After this the cart
            // holds Tea 2 × 12.50 and Mug 1 × 9.90, so 34.90 before any further calculation.
            HomeController.FillCart(ShopData.Customers[1]);
            // Initialize builds the container and stores it as EngineContext.Current, so the
            // Resolve call below and the controller factory both use this instance.
            var engine = EngineContext.Initialize();
            // The default of making every descriptor found under ~/Plugins active is written only
            // when App_Data has no Settings.json. On later starts the saved settings are left as
            // they are.
            if (!File.Exists(CommonHelper.MapPath("~/App_Data/Settings.json")))
                engine.Resolve<ISettingService>().SaveSetting(new PaymentSettings
                {
                    ActivePaymentMethodSystemNames = PluginManager.Plugins.Select(p => p.SystemName).ToList()
                });
            // None of the controllers below has a parameterless constructor, which MVC's default
            // factory needs. Their constructor arguments have to be supplied by this factory
            // instead.
            ControllerBuilder.Current.SetControllerFactory(new NopControllerFactory());
            // The publisher's routes are added first. ASP.NET routing takes the first route that
            // matches, so these win over the shop's own routes below.
            RoutePublisher.RegisterRoutes(RouteTable.Routes);
            // For example, /checkout/completed/5 calls CheckoutController.Completed with orderId
            // 5. PlaceOrder redirects to this route by its name.
            RouteTable.Routes.MapRoute("CheckoutCompleted", "checkout/completed/{orderId}", new { controller = "Checkout", action = "Completed" });
            // Catch-all route with no id segment: "/" gives Home/Index and "/Checkout/Confirm"
            // gives Checkout/Confirm. It must stay last, or it would shadow the routes above.
            RouteTable.Routes.MapRoute("Default", "{controller}/{action}", new { controller = "Home", action = "Index" });
        }

        protected void Application_EndRequest()
        {
            // Disposes the lifetime scope that EngineContext opened for this request, along with
            // the per-request services resolved in it.
            EngineContext.EndRequest();
        }
    }

    public class HomeController : Controller
    {
        private readonly IWorkContext workContext;

        public HomeController(IWorkContext workContext)
        {
            this.workContext = workContext;
        }

        /// <summary>
        /// Appends and never merges. Calling it twice leaves four items, with Tea and Mug each
        /// listed twice at their own quantities.
        /// </summary>
        public static void FillCart(Customer customer)
        {
            customer.ShoppingCartItems.Add(new ShoppingCartItem { ShoppingCartType = ShoppingCartType.ShoppingCart, ProductName = "Tea", UnitPrice = 12.50m, Quantity = 2 });
            customer.ShoppingCartItems.Add(new ShoppingCartItem { ShoppingCartType = ShoppingCartType.ShoppingCart, ProductName = "Mug", UnitPrice = 9.90m, Quantity = 1 });
        }

        public ActionResult Index()
        {
            // The model is WorkContext's current customer. While an admin impersonates, that is
            // the impersonated shopper, so the shopper's cart is shown.
            return View(workContext.CurrentCustomer);
        }

        [HttpPost]
        public ActionResult AddToCart()
        {
            // Each post adds the same two items again. The redirect that follows keeps a page
            // refresh from repeating the post.
            FillCart(workContext.CurrentCustomer);
            return RedirectToAction("Index");
        }
    }

    public class AdminController : Controller
    {
        private readonly IPluginFinder pluginFinder;
        private readonly ISettingService settingService;
        /// <summary>
        /// Resolved from the container through ISettingService.LoadSetting, once per request scope.
        /// Changes made by Activate are persisted only through SaveSetting.
        /// </summary>
        private readonly PaymentSettings paymentSettings;

        public AdminController(IPluginFinder pluginFinder, ISettingService settingService, PaymentSettings paymentSettings)
        {
            this.pluginFinder = pluginFinder;
            this.settingService = settingService;
            this.paymentSettings = paymentSettings;
        }

        public ActionResult Plugins()
        {
            // The view gets the list of active system names, to mark which of the listed plugins
            // are active.
            ViewBag.Active = paymentSettings.ActivePaymentMethodSystemNames;
            // LoadPluginsMode.All also lists plugins that are not installed, so they can be
            // installed from this page.
            return View(pluginFinder.GetPluginDescriptors(LoadPluginsMode.All).ToList());
        }

        /// <summary>
        /// Installs or uninstalls a plugin; as in the host, it takes full effect after a restart.
        /// </summary>
        [HttpPost]
        public ActionResult Install(string systemName, bool install)
        {
            // Mode All is needed so that a plugin not yet installed can be found. An unknown name
            // gives a null descriptor, and calling Instance on it throws. Instance builds a new
            // plugin through the container and sets its descriptor, which Install and Uninstall
            // use for the system name.
            var plugin = pluginFinder.GetPluginDescriptorBySystemName(systemName, LoadPluginsMode.All).Instance<IPlugin>();
            if (install) plugin.Install();
            else plugin.Uninstall();
            return RedirectToAction("Plugins");
        }

        [HttpPost]
        public ActionResult Activate(string systemName, bool active)
        {
            // Removing first keeps the name from being listed twice when it is activated again. An
            // active name moves to the end: with ["A","B"], Activate("A", true) gives ["B","A"].
            paymentSettings.ActivePaymentMethodSystemNames.Remove(systemName);
            if (active) paymentSettings.ActivePaymentMethodSystemNames.Add(systemName);
            // Persists the changed list. Without this call the change would be lost when the
            // request scope ends.
            settingService.SaveSetting(paymentSettings);
            return RedirectToAction("Plugins");
        }

        /// <summary>
        /// Renders the plugin's configuration child action; its form posts back here.
        /// </summary>
        public ActionResult Configure(string systemName)
        {
            // The default mode here is InstalledOnly, so a plugin that is not installed gives a
            // null descriptor and the call on it throws.
            return View(pluginFinder.GetPluginDescriptorBySystemName(systemName).Instance<IPaymentMethod>());
        }

        /// <summary>
        /// Checks out for the shopper: the admin acts as that customer until stopped.
        /// </summary>
        [HttpPost]
        public ActionResult Impersonate(bool stop = false)
        {
            // Starting sets CustomerId to the first admin and ImpersonatedCustomerId to the first
            // non-admin. WorkContext then returns the shopper as the current customer, because the
            // signed-in customer is an admin. Stopping clears both keys, so WorkContext falls back
            // to the first non-admin.
            Session["CustomerId"] = stop ? (int?)null : ShopData.Customers.First(c => c.IsAdmin).Id;
            Session["ImpersonatedCustomerId"] = stop ? (int?)null : ShopData.Customers.First(c => !c.IsAdmin).Id;
            return RedirectToAction("Index", "Home");
        }
    }

    public class CheckoutController : Controller
    {
        private readonly IWorkContext workContext;
        private readonly IStoreContext storeContext;
        private readonly IPaymentService paymentService;
        private readonly IGenericAttributeService genericAttributeService;
        private readonly IOrderTotalCalculationService orderTotalCalculationService;
        private readonly IOrderProcessingService orderProcessingService;
        private readonly IOrderService orderService;
        private readonly IWebHelper webHelper;

        public CheckoutController(IWorkContext workContext, IStoreContext storeContext, IPaymentService paymentService,
            IGenericAttributeService genericAttributeService, IOrderTotalCalculationService orderTotalCalculationService,
            IOrderProcessingService orderProcessingService, IOrderService orderService, IWebHelper webHelper)
        {
            this.workContext = workContext;
            this.storeContext = storeContext;
            this.paymentService = paymentService;
            this.genericAttributeService = genericAttributeService;
            this.orderTotalCalculationService = orderTotalCalculationService;
            this.orderProcessingService = orderProcessingService;
            this.orderService = orderService;
            this.webHelper = webHelper;
        }

        /// <summary>
        /// Loads the method named by the customer's SelectedPaymentMethod attribute for the current
        /// store. The later checkout steps therefore depend on the POST to PaymentMethod having
        /// saved that attribute first.
        /// </summary>
        private IPaymentMethod SelectedMethod()
        {
            return paymentService.LoadPaymentMethodBySystemName(genericAttributeService.GetAttribute<string>(workContext.CurrentCustomer,
                SystemCustomerAttributeNames.SelectedPaymentMethod, storeContext.CurrentStore.Id));
        }

        public ActionResult PaymentMethod()
        {
            var cart = workContext.CurrentCustomer.ShoppingCartItems;
            ViewBag.Cart = cart;
            // The total leaves out any payment method fee, because no method has been chosen yet
            // on this page.
            ViewBag.Total = orderTotalCalculationService.GetShoppingCartTotal(cart, usePaymentMethodAdditionalFee: false);
            return View(paymentService.LoadActivePaymentMethods(workContext.CurrentCustomer, storeContext.CurrentStore.Id));
        }

        [HttpPost]
        public ActionResult PaymentMethod(string paymentMethod)
        {
            genericAttributeService.SaveAttribute(workContext.CurrentCustomer, SystemCustomerAttributeNames.SelectedPaymentMethod, paymentMethod, storeContext.CurrentStore.Id);
            // A method with SkipPaymentInfo goes straight to Confirm. Every other method first
            // shows its payment info page.
            return RedirectToAction(SelectedMethod().SkipPaymentInfo ? "Confirm" : "PaymentInfo");
        }

        public ActionResult PaymentInfo()
        {
            return View(SelectedMethod());
        }

        public ActionResult Confirm()
        {
            // Uses the default arguments, unlike the PaymentMethod page, which passes
            // usePaymentMethodAdditionalFee false.
            ViewBag.Total = orderTotalCalculationService.GetShoppingCartTotal(workContext.CurrentCustomer.ShoppingCartItems);
            return View(SelectedMethod());
        }

        /// <summary>
        /// Places the order: the payment info from the method's controller, then the payment, then
        /// its post-processing (which may send the shopper on).
        /// </summary>
        [HttpPost]
        [ActionName("Confirm")]
        public ActionResult PlaceOrder(FormCollection form)
        {
            var method = SelectedMethod();
            // The method names its own controller type. That controller is resolved from the
            // request's scope and must derive from BasePaymentController, or the cast throws.
            var paymentController = (BasePaymentController)EngineContext.Current.Resolve(method.GetControllerType());
            // The method's controller turns the posted form into the payment request. The shop
            // then fills in store, customer, method name and total, replacing whatever the
            // controller set for them.
            var request = paymentController.GetPaymentInfo(form);
            request.StoreId = storeContext.CurrentStore.Id;
            request.CustomerId = workContext.CurrentCustomer.Id;
            request.PaymentMethodSystemName = method.PluginDescriptor.SystemName;
            // A null cart total is sent as 0.
            request.OrderTotal = orderTotalCalculationService.GetShoppingCartTotal(workContext.CurrentCustomer.ShoppingCartItems) ?? 0;
            var result = orderProcessingService.PlaceOrder(request);
            if (result.Errors.Any())
            {
                ViewBag.Errors = result.Errors;
                // On errors, the Confirm page is rendered again with the errors, the total and the
                // selected method. No order is post-processed.
                return Confirm();
            }
            // Post-processing may send the shopper on, by a redirect or by a posted form. In the
            // posted-form case the request's "nop.IsPOSTBeingDone" item is set, which WebHelper
            // reads.
            paymentService.PostProcessPayment(new PostProcessPaymentRequest { Order = result.PlacedOrder });
            // When the response is already being redirected or a form post is under way, an empty
            // result keeps MVC from writing a second response.
            if (webHelper.IsRequestBeingRedirected || webHelper.IsPostBeingDone)
                return new EmptyResult();
            return RedirectToRoute("CheckoutCompleted", new { orderId = result.PlacedOrder.Id });
        }

        public ActionResult Completed(int orderId)
        {
            return View(orderService.GetOrderById(orderId));
        }
    }
}
