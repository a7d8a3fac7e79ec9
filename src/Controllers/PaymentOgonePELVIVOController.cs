/*
 * Runs checkout, configuration and gateway callbacks for four payment instances (OgonePELVIVO,
 * OgoneRedirectPELVIVO, PostFinancePELVIVO, PostFinanceRedirectPELVIVO) through one controller.
 * Most actions first call SetContext with an instance name, which loads that instance's settings
 * into the shared settingsservice field that the rest of the code reads. PaymentInfo computes the
 * cart total with GetCartTotal and builds one post-data set per enabled brand. Accept stores the
 * gateway's query string in session, where CheckPaymentAuthorized and GetPaymentInfo read it back.
 * PDTHandler and IPNHandler hand callbacks to ProcessRequest, which validates them, finds the
 * order and marks it paid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;
using Nop.Plugin.Payments.OgonePELVIVO.Models;
using Nop.Services.Configuration;
using Nop.Services.Payments;
using Nop.Web.Framework.Controllers;
using Nop.Services.Orders;
using getYourNet.PostFinance;
using Nop.Services.Logging;
using Nop.Core;
using System.Globalization;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Orders;
using Nop.Services.Catalog;
using Nop.Services.Directory;
using Nop.Core.Domain.Directory;
using Nop.Services.Common;
using Nop.Core.Domain.Customers;
using Nop.Services.Localization;

namespace Nop.Plugin.Payments.OgonePELVIVO.Controllers
{
    public class PaymentOgonePELVIVOController : BasePaymentController
    {
        /// <summary>
        /// The session from this context carries the gateway response from Accept to
        /// CheckPaymentAuthorized and GetPaymentInfo under the key "OgoneOrderPaymentInfo".
        /// </summary>
        private readonly HttpContextBase _httpContext;
        private readonly IWorkContext _workContext;
        private readonly IPaymentService _paymentService;
        private readonly IOrderService _orderService;
        private readonly IOrderProcessingService _orderProcessingService;
        private readonly ILogger _logger;
        private readonly IWebHelper _webHelper;
        private readonly PaymentSettings _paymentSettings;
        private readonly IPriceCalculationService _priceCalculationService;
        private readonly IOrderTotalCalculationService _orderTotalCalculationService;
        private readonly ICurrencyService _currencyService;
        private readonly IGenericAttributeService _genericAttributeService;
        private readonly IStoreContext _storeContext;
        private readonly ILocalizationService _localizationService;
        /// <summary>
        /// Set by ProcessRequest from the callback's order id and read by PDTHandler right after
        /// that call, so both must run on the same controller instance.
        /// </summary>
        private int OrderID;
        /// <summary>
        /// Written by GetCartTotal: total is the cart total as calculated, orderTotal is that value
        /// converted to the working currency and rounded to two decimals.
        /// </summary>
        private decimal total,orderTotal;
        /// <summary>
        /// Working currency captured by GetCartTotal; its code is sent as the "currency" parameter.
        /// </summary>
        private Currency cur;
        /// <summary>
        /// Null until SetContext runs; every method that reads it depends on SetContext having been
        /// called earlier in the same request.
        /// </summary>
        private OgonePELVIVOPaymentSettingsService settingsservice;
        
        public PaymentOgonePELVIVOController(HttpContextBase httpContext,IWorkContext workContext, 
            IPaymentService paymentService,IOrderService orderService,IOrderProcessingService orderProcessingService,
            ILogger logger,IWebHelper webHelper,PaymentSettings paymentSettings,
            IPriceCalculationService priceCalculationService,IOrderTotalCalculationService orderTotalCalculationService,
            ICurrencyService currencyService,IGenericAttributeService genericAttributeService,IStoreContext storeContext,
            ILocalizationService localizationService)
        {
            _httpContext = httpContext;
            _workContext = workContext;
            _paymentService = paymentService;
            _orderService = orderService;
            _orderProcessingService = orderProcessingService;
            _logger = logger;
            _webHelper = webHelper;
            _paymentSettings = paymentSettings;
            _priceCalculationService = priceCalculationService;
            _orderTotalCalculationService = orderTotalCalculationService;
            _currencyService = currencyService;
            _genericAttributeService = genericAttributeService;
            _storeContext = storeContext;
            _localizationService = localizationService;
        }

        /// <summary>
        /// Builds a context from the instance name and then replaces the freshly created settings
        /// object with the one resolved from the container, so reads see stored values.
        /// </summary>
        private void SetContext(string name)
        {
            settingsservice=new OgonePELVIVOPaymentSettingsService(new OgonePELVIVOContext(name));
            settingsservice.Resolve(); 
        }

        /// <summary>
        /// The four GET configure actions differ only in the instance name they pass to SetContext
        /// before the shared Configure builds the form.
        /// </summary>
        [AdminAuthorizeAttribute]
        [ChildActionOnly]
        public ActionResult ConfigureOgonePELVIVO()
        {
            SetContext("OgonePELVIVO");
            return Configure();
        }

        [AdminAuthorizeAttribute]
        [ChildActionOnly]
        public ActionResult ConfigureOgoneRedirectPELVIVO()
        {
            SetContext("OgoneRedirectPELVIVO");
            return Configure();
        }

        [AdminAuthorizeAttribute]
        [ChildActionOnly]
        public ActionResult ConfigurePostFinancePELVIVO()
        {
            SetContext("PostFinancePELVIVO");
            return Configure();
        }

        [AdminAuthorizeAttribute]
        [ChildActionOnly]
        public ActionResult ConfigurePostFinanceRedirectPELVIVO()
        {
            SetContext("PostFinanceRedirectPELVIVO");
            return Configure();
        }
                
        /// <summary>
        /// Copies each stored setting of the current instance into a new model; InstanceType comes
        /// from the context rather than the settings object.
        /// </summary>
        private ActionResult Configure()
        {
            var model = new ConfigurationModel();
            model.InstanceType=settingsservice.Context.InstanceType;

            model.GatewayUrl=settingsservice.Settings.GatewayUrl;
            model.PSPID=settingsservice.Settings.PSPID;
            model.HashKey=settingsservice.Settings.HashKey;      
            model.AdditionalFee=settingsservice.Settings.AdditionalFee;
            model.AdditionalFeePercentage=settingsservice.Settings.AdditionalFeePercentage;            
        
            model.LicenseKey = settingsservice.Settings.LicenseKey;
            model.Parameters = settingsservice.Settings.Parameters;
            model.APIUrl = settingsservice.Settings.APIUrl;
            model.APIUser = settingsservice.Settings.APIUser;
            model.APIPassword = settingsservice.Settings.APIPassword;
            model.CDNTemplates= settingsservice.Settings.CDNTemplates;
            model.PaymentMethods= settingsservice.Settings.PaymentMethods;
            model.Status91Paid = settingsservice.Settings.Status91Paid;
            model.IframeEmbed = settingsservice.Settings.IframeEmbed;
            model.SkipPaymentInfo = settingsservice.Settings.SkipPaymentInfo;

            return View("~/Plugins/Payments.OgonePELVIVO/Views/PaymentOgonePELVIVO/Configure.cshtml", model);
        }

        /// <summary>
        /// SetContext runs before the validity check so both branches use this instance; an invalid
        /// model re-renders the stored values, and the submitted input is not kept.
        /// </summary>
        [AdminAuthorizeAttribute]
        [ChildActionOnly]
        [HttpPost]
        public ActionResult ConfigureOgonePELVIVO(ConfigurationModel model)
        {
            SetContext("OgonePELVIVO");
            if (!ModelState.IsValid)
            {
                return ConfigureOgonePELVIVO();
            }
            return Configure(model);
        }

        [AdminAuthorizeAttribute]
        [ChildActionOnly]
        [HttpPost]
        public ActionResult ConfigureOgoneRedirectPELVIVO(ConfigurationModel model)
        {
            SetContext("OgoneRedirectPELVIVO");
            if (!ModelState.IsValid)
            {
                return ConfigureOgoneRedirectPELVIVO();
            }
            return Configure(model);
        }

        [AdminAuthorizeAttribute]
        [ChildActionOnly]
        [HttpPost]
        public ActionResult ConfigurePostFinancePELVIVO(ConfigurationModel model)
        {
            SetContext("PostFinancePELVIVO");
            if (!ModelState.IsValid)
            {
                return ConfigurePostFinancePELVIVO();
            }
            return Configure(model);
        }

        [AdminAuthorizeAttribute]
        [ChildActionOnly]
        [HttpPost]
        public ActionResult ConfigurePostFinanceRedirectPELVIVO(ConfigurationModel model)
        {
            SetContext("PostFinanceRedirectPELVIVO");
            if (!ModelState.IsValid)
            {
                return ConfigurePostFinanceRedirectPELVIVO();
            }
            return Configure(model);
        }

        /// <summary>
        /// Overwrites every stored field of the current instance with the posted values and saves
        /// them; InstanceType is refilled from the context because the copy above does not touch
        /// it.
        /// </summary>
        private ActionResult Configure(ConfigurationModel model)
        {
            settingsservice.Settings.GatewayUrl=model.GatewayUrl;
            settingsservice.Settings.PSPID=model.PSPID;
            settingsservice.Settings.HashKey=model.HashKey;      
            settingsservice.Settings.AdditionalFee=model.AdditionalFee;
            settingsservice.Settings.AdditionalFeePercentage=model.AdditionalFeePercentage;            
        
            settingsservice.Settings.LicenseKey = model.LicenseKey;
            settingsservice.Settings.Parameters = model.Parameters;
            settingsservice.Settings.APIUrl = model.APIUrl;
            settingsservice.Settings.APIUser = model.APIUser;
            settingsservice.Settings.APIPassword = model.APIPassword;
            settingsservice.Settings.CDNTemplates = model.CDNTemplates;
            settingsservice.Settings.PaymentMethods=model.PaymentMethods;
            settingsservice.Settings.Status91Paid = model.Status91Paid;
            settingsservice.Settings.IframeEmbed = model.IframeEmbed;
            settingsservice.Settings.SkipPaymentInfo = model.SkipPaymentInfo;
            settingsservice.Save();
            
            model.InstanceType = settingsservice.Context.InstanceType;
            return View("~/Plugins/Payments.OgonePELVIVO/Views/PaymentOgonePELVIVO/Configure.cshtml", model);
        }

        /// <summary>
        /// Keeps the query string rather than the posted form, wrapped in a new
        /// ProcessPaymentRequest under "PaymentResponse"; any earlier session value is replaced.
        /// </summary>
        public ActionResult Accept(FormCollection form)
        {
            var result = new ProcessPaymentRequest();
            result.CustomValues.Add("PaymentResponse", Request.QueryString);
            _httpContext.Session["OgoneOrderPaymentInfo"] = result;

            return View("~/Plugins/Payments.OgonePELVIVO/Views/PaymentOgonePELVIVO/Accept.cshtml");
        }

        public ActionResult Decline()
        {
   
            return View("~/Plugins/Payments.OgonePELVIVO/Views/PaymentOgonePELVIVO/Decline.cshtml");
        }

        public ActionResult Exception()
        {
            return View("~/Plugins/Payments.OgonePELVIVO/Views/PaymentOgonePELVIVO/Exception.cshtml");
        }

        public ActionResult Loading()
        {
            return View("~/Plugins/Payments.OgonePELVIVO/Views/PaymentOgonePELVIVO/Loading.cshtml");
        }

        [ChildActionOnly]
        public ActionResult PaymentInfoOgonePELVIVO()
        {
            // When an administrator is impersonating, the customer's selected method is switched
            // to the redirect instance and its view is shown instead of the embedded form.
            var customer = _workContext.OriginalCustomerIfImpersonated;
            if (customer != null)
            {
                _genericAttributeService.SaveAttribute<string>(_workContext.CurrentCustomer, SystemCustomerAttributeNames.SelectedPaymentMethod, "Payments.OgoneRedirectPELVIVO", _storeContext.CurrentStore.Id);
                return View("~/Plugins/Payments.OgonePELVIVO/Views/PaymentOgonePELVIVO/PaymentInfoOgoneRedirect.cshtml");
            }
            SetContext("OgonePELVIVO");
            return PaymentInfo();

        }

        [ChildActionOnly]
        public ActionResult PaymentInfoOgoneRedirectPELVIVO()
        {
            return View("~/Plugins/Payments.OgonePELVIVO/Views/PaymentOgonePELVIVO/PaymentInfoOgoneRedirect.cshtml");
        }

        /// <summary>
        /// Same pattern as PaymentInfoOgonePELVIVO, with PostFinance instance names and views.
        /// </summary>
        [ChildActionOnly]
        public ActionResult PaymentInfoPostFinancePELVIVO()
        {
            var customer = _workContext.OriginalCustomerIfImpersonated;
            if (customer != null)
            {
                _genericAttributeService.SaveAttribute<string>(_workContext.CurrentCustomer, SystemCustomerAttributeNames.SelectedPaymentMethod, "Payments.PostFinanceRedirectPELVIVO", _storeContext.CurrentStore.Id);
                return View("~/Plugins/Payments.OgonePELVIVO/Views/PaymentOgonePELVIVO/PaymentInfoPostFinanceRedirect.cshtml");
            }
            SetContext("PostFinancePELVIVO");
            return PaymentInfo();
        }

        [ChildActionOnly]
        public ActionResult PaymentInfoPostFinanceRedirectPELVIVO()
        {
            return View("~/Plugins/Payments.OgonePELVIVO/Views/PaymentOgonePELVIVO/PaymentInfoPostFinanceRedirect.cshtml");
        }

        /// <summary>
        /// Only items of type ShoppingCart count, and a null total becomes zero. Example: a total
        /// of 10.00 at rate 1.0735 converts to 10.735, which Math.Round turns into 10.74.
        /// </summary>
        private void GetCartTotal()
        {
            var cart = _workContext.CurrentCustomer.ShoppingCartItems
                .Where(sci => sci.ShoppingCartType == ShoppingCartType.ShoppingCart)
                .ToList();

            decimal? shoppingCartTotal = _orderTotalCalculationService.GetShoppingCartTotal(cart, null, true);
            total = shoppingCartTotal.HasValue ? shoppingCartTotal.Value : decimal.Zero;
            cur = _workContext.WorkingCurrency;
            decimal d = _currencyService.ConvertCurrency(total, cur.Rate);
            orderTotal = Math.Round(d, 2);
        }

        private ActionResult PaymentInfo()
        {
            // Must run before AddPaymentMethod, which reads orderTotal and cur.
            GetCartTotal();

            PaymentInfoModel model = new PaymentInfoModel();
            model.paymentconfigs = new List<PaymentConfig>();

            model.RedirectUrl=settingsservice.Settings.GatewayUrl;
            model.IframeEmbed=settingsservice.Settings.IframeEmbed;

            // With CDNTemplates off, templates come from the plugin's content folder under the
            // store location.
            string templateroot="https://cdn.templates.example/ogonetemplates2/";
            if (!settingsservice.Settings.CDNTemplates)
            {
                templateroot=_webHelper.GetStoreLocation(true) + "Plugins/Payments.OgonePELVIVO/Content/PaymentOgonePELVIVO/Templates/";
            }
            string template="Vorlage.html";
            string template2= "Vorlage2.html";
            // Without iframe embedding, the card and the non-card brands both use the same
            // template file.
            if (!settingsservice.Settings.IframeEmbed)
            {
                template="Vorlage3.html";
                template2= "Vorlage3.html";
            }

            // Each call adds a brand only if it is enabled in settings; card brands use the first
            // template and the last two brands the second. The last argument is passed through as
            // FrameHeight.
            AddPaymentMethod(model,"VISA","Visa","CreditCard",templateroot+template,1);
            AddPaymentMethod(model,"MasterCard","MasterCard","CreditCard",templateroot+template,1);
            AddPaymentMethod(model,"American Express","AmericanExpress","CreditCard",templateroot+template,1);
            AddPaymentMethod(model,"Diners Club","DinersClub","CreditCard",templateroot+template,1);
            AddPaymentMethod(model,"Maestro","Maestro","CreditCard",templateroot+template,2);
            AddPaymentMethod(model,"PostFinance Card","PFCard","PostFinance Card",templateroot+template2,3);
            AddPaymentMethod(model,"PostFinance e-finance","PFEFinance","PostFinance e-finance",templateroot+template2,3);                        

            return View("~/Plugins/Payments.OgonePELVIVO/Views/PaymentOgonePELVIVO/PaymentInfo.cshtml", model);
        }

        /// <summary>
        /// Builds one brand's post data: first the free-form settings parameters, then the fixed
        /// gateway fields, then InitializePost with the hash key. Only the resulting PostData pairs
        /// reach the view.
        /// </summary>
        private void AddPaymentMethod(PaymentInfoModel model,string brand, string cssclass,string pm,string template,int frameHeight)
        {
            // This is a substring check on the PaymentMethods string, so any text containing the
            // brand name, such as "VISA,Maestro", enables that brand.
            if (!settingsservice.Settings.PaymentMethods.Contains(brand)) return;

            var paymentconfig = new PaymentConfig
            {
                Brand = brand,
                Class = cssclass,
                Pm = pm,
                Template = template,
                FrameHeight = frameHeight
            };
            paymentconfig.postinfo = new List<KeyValuePair<string, string>>();

            var postinfo = new EPaymentPostInfo();
            postinfo.HashKey = settingsservice.Settings.HashKey;

            var prm = settingsservice.Settings.Parameters;
            var reader = new System.IO.StringReader(prm);
            string line="";
            var splitted = new string[2];
            // Each line containing '=' is split at the first '=' only, so "PARAMVAR=a=b" gives key
            // "PARAMVAR" and value "a=b"; lines without '=' are skipped.
            while ((line = reader.ReadLine()) != null)
            {
                if (line.Contains("="))
                {
                    splitted = line.Split(new[] { '=' }, 2);
                    postinfo.Parameters.Add(splitted[0], splitted[1]);
                }
            }

            // Uses the https store location when the current page URL starts with "https", so the
            // return URLs below keep the page's scheme.
            var ipAddress = _webHelper.GetStoreLocation(_webHelper.GetThisPageUrl(false).StartsWith("https") ? true : false);
            // A new random 30-character hex string from a GUID is sent as orderID for each brand,
            // not the store's order id.
            var customerId = Guid.NewGuid().ToString("N").Substring(0, 30);

            postinfo.Parameters.Add("PM", pm);
             postinfo.Parameters.Add("BRAND", brand);
             postinfo.Parameters.Add("TP", template);
             postinfo.Parameters.Add("PSPID",settingsservice.Settings.PSPID );
             postinfo.Parameters.Add("orderID", customerId);
             // Amount in hundredths of the currency unit: an orderTotal of 10.74 is sent as
             // "1074"; rounding in GetCartTotal keeps this exact.
             postinfo.Parameters.Add("amount",Convert.ToInt32(orderTotal*100).ToString());
             postinfo.Parameters.Add("currency", cur.CurrencyCode);
             postinfo.Parameters.Add("language", _workContext.WorkingLanguage.LanguageCulture);
             postinfo.Parameters.Add("accepturl", ipAddress + "Plugins/PaymentOgonePELVIVO/Accept");
             postinfo.Parameters.Add("declineurl", ipAddress + "Plugins/PaymentOgonePELVIVO/Decline");
             postinfo.Parameters.Add("exceptionurl", ipAddress + "Plugins/PaymentOgonePELVIVO/Exception");
             postinfo.Parameters.Add("operation", "RES");
             // COMPLUS carries the instance name, which ProcessRequest reads back to choose which
             // settings to load.
             postinfo.Parameters.Add("COMPLUS",settingsservice.Context.InstanceName );
             postinfo.Parameters.Add("LicKey", settingsservice.Settings.LicenseKey);
                               
            // If InitializePost returns false, the brand is still added to the model, but with no
            // post data.
            if (EPaymentUtilities.InitializePost(postinfo))
            {
                foreach (var item in postinfo.PostData)
                {
                    paymentconfig.postinfo.Add(item);
                }
            }
            model.paymentconfigs.Add(paymentconfig);
        }

        
        /// <summary>
        /// Returns status 1 only when a stored response exists and its "amount" parses, in
        /// invariant culture, to exactly the current orderTotal; a missing or unparsable amount is
        /// caught and yields 0. Example: "10.74" against an orderTotal of 10.74 gives 1.
        /// </summary>
        [ValidateInput(false)]
        public ActionResult CheckPaymentAuthorized(FormCollection form)
        {
            var payput = (ProcessPaymentRequest)_httpContext.Session["OgoneOrderPaymentInfo"];
            int ret = 0;
            if (payput != null)
            {
                GetCartTotal();

                try
                {
                    
                    var data = (System.Collections.Specialized.NameValueCollection)payput.CustomValues["PaymentResponse"];
                    var val = data["amount"];
                    var valued = decimal.Parse(val, CultureInfo.InvariantCulture);
                    if (valued == orderTotal)
                    {
                        ret = 1;
                    }

                }
                catch
                {
                }
            }
            return Json(new { status = ret });
        }

        
        /// <summary>
        /// With id 0 or an unknown order, the view gets an empty message. Otherwise the message is
        /// the localized order status, and the payment is posted again when the payment service
        /// allows it.
        /// </summary>
        [ValidateInput(false)]
        public ActionResult OrderPayment(int id)
        {
            var orderpayment = new OrderPaymentModel();
            orderpayment.Message = "";
            if (id != 0)
            {
                var order = _orderService.GetOrderById(id);
                if (order != null)
                {
                    _paymentService.LoadPaymentMethodBySystemName(order.PaymentMethodSystemName);
                    orderpayment.CanRePostProcessPayment=_paymentService.CanRePostProcessPayment(order);
                    orderpayment.Message = order.OrderStatus.GetLocalizedEnum(_localizationService, _workContext);

                    if (_paymentService.CanRePostProcessPayment(order))
                    {
                        var postProcessPaymentRequest = new PostProcessPaymentRequest();
                        postProcessPaymentRequest.Order = order;
                        _paymentService.PostProcessPayment(postProcessPaymentRequest);


                        // When PostProcessPayment has already started a redirect or a post, plain
                        // text is returned instead of rendering the view over that response.
                        if (_webHelper.IsRequestBeingRedirected || _webHelper.IsPostBeingDone)
                        {
                            return Content("Redirected");
                        }
                    }
                }
            }
            return View("~/Plugins/Payments.OgonePELVIVO/Views/PaymentOgonePELVIVO/OrderPayment.cshtml",orderpayment);
        }


        /// <summary>
        /// Performs no checks; the list is always empty.
        /// </summary>
        [NonAction]
        public override IList<string> ValidatePaymentForm(FormCollection form)
        {
            var warnings = new List<string>();
            return warnings;
        }

        /// <summary>
        /// Returns the response stored by Accept, or an empty request when the session holds none.
        /// </summary>
        [NonAction]
        public override ProcessPaymentRequest GetPaymentInfo(FormCollection form)
        {
            var paymentInfo = (ProcessPaymentRequest)_httpContext.Session["OgoneOrderPaymentInfo"];
            if (paymentInfo==null)
            {
                 paymentInfo=new ProcessPaymentRequest();
            }
            return paymentInfo;           
        }

        /// <summary>
        /// Returns true only when the callback names an instance, passes ValidateRequest with that
        /// instance's hash key, carries an ORDERID, matches an order and has a status counted as
        /// paid. Any other case returns false without changes.
        /// </summary>
        [NonAction]
        private bool ProcessRequest(System.Collections.Specialized.NameValueCollection col)
        {

            var instancename=col["COMPLUS"];
            if (string.IsNullOrEmpty(instancename)) return false;

            // COMPLUS comes back with the value sent by AddPaymentMethod, so this loads the same
            // instance's settings.
            SetContext(instancename);


            EPaymentRequestInfo opi = new EPaymentRequestInfo();
            opi.Parameters = col; //pass the result to the payment request info object instance
            opi.HashKey=settingsservice.Settings.HashKey;
            if (!EPaymentUtilities.ValidateRequest(opi)) return false;


            string orderid = opi.Parameters["ORDERID"]; 

            if (!string.IsNullOrEmpty(orderid))
            {                                
                // Assigned before the order lookup, so PDTHandler sees it even when the lookup
                // fails.
                OrderID = opi.OrderID;
                                
                Order order = null;
                // Redirect instances find the order by the numeric OrderID; direct instances
                // search by authorization transaction id and the system name "Payments." plus the
                // instance name.
                bool RedirectMode = settingsservice.Context.InstanceType == InstanceTypes.OgoneRedirect || settingsservice.Context.InstanceType == InstanceTypes.PostFinanceRedirect;
                if (RedirectMode)
                {
                    order = _orderService.GetOrderById(opi.OrderID);                    
                }
                else
                {
                    order = _orderService.GetOrderByAuthorizationTransactionIdAndPaymentMethod(orderid, "Payments." + settingsservice.Context.InstanceName);
                }

                if (order != null)
                {

                    // Status "9" always counts as paid; "91" counts only when Status91Paid is set
                    // or in redirect mode.
                    if (opi.Status == "9" || (settingsservice.Settings.Status91Paid && opi.Status == "91")  || (RedirectMode && opi.Status=="91") )
                    {
                        if (_orderProcessingService.CanMarkOrderAsPaid(order))
                        {
                            _orderProcessingService.MarkOrderAsPaid(order);
                        }
                        // The note is added whenever the status qualifies, even if the order could
                        // not be marked paid again.
                        AddOrderNote(col, order);
                        return true;

                    }
                }
            }
            return false;

        }

        /// <summary>
        /// Writes every callback key and value as "KEY:value" lines into one note hidden from the
        /// customer, then saves the order.
        /// </summary>
        [NonAction]
        private void AddOrderNote(System.Collections.Specialized.NameValueCollection col, Order order)
        {
            var sb=new StringBuilder();
            foreach (var item in col.AllKeys)
            {
                sb.AppendLine(item + ":" + col[item]);
            }
            
            order.OrderNotes.Add(new OrderNote()
            {
                Note = sb.ToString(),
                DisplayToCustomer = false,
                CreatedOnUtc = DateTime.UtcNow
            });
            _orderService.UpdateOrder(order);
        }

        /// <summary>
        /// Success leads to the checkout-completed page for OrderID as set by ProcessRequest; any
        /// failure goes to the home page.
        /// </summary>
        [ValidateInput(false)]
        public ActionResult PDTHandler(FormCollection form)
        {
            if (ProcessRequest(Request.QueryString))
            {

                return RedirectToRoute("CheckoutCompleted", new { orderId = OrderID });
            }
            else
            {
                return RedirectToAction("Index", "Home", new { area = "" });
            }

        }

        /// <summary>
        /// The result is not used; the response body is always empty.
        /// </summary>
        [ValidateInput(false)]
        public ActionResult IPNHandler()
        {
            ProcessRequest(Request.QueryString);
            return Content("");
        }

        /// <summary>
        /// Ignores the form and goes to the home page.
        /// </summary>
        public ActionResult CancelOrder(FormCollection form)
        {
            return RedirectToAction("Index", "Home", new { area = "" });
        }

    }
}
