/*
 * Implements a payment method that runs in one of two modes, chosen by the instance type held by a
 * lazily built settings service. Direct-link instances check the signed gateway reply stored in
 * the request's custom values. ProcessPayment then posts a follow-up call to the gateway's
 * maintenance API and maps the XML status it returns to an order payment status. Redirect
 * instances leave the order Pending, and PostProcessPayment sends the customer's browser to the
 * gateway with signed order fields in the query string. Every member that reads settings or the
 * instance type calls SetContext first. Install writes default URLs, settings and locale strings.
 */
using getYourNet.PostFinance;
using Nop.Core;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Infrastructure;
using Nop.Core.Plugins;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Services.Tax;
using Nop.Web.Framework;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using System.Web.Routing;
using System.Xml.Linq;

namespace Nop.Plugin.Payments.OgonePELVIVO
{
    /// <summary>
    /// OgonePELVIVO payment processor
    /// </summary>
    public class OgonePELVIVOPaymentProcessor : BasePlugin, IPaymentMethod
    {
        #region Fields

        private readonly ICurrencyService _currencyService;
        private readonly CurrencySettings _currencySettings;
        private readonly IWebHelper _webHelper;
        private readonly ICheckoutAttributeParser _checkoutAttributeParser;
        private readonly ITaxService _taxService;
        private readonly IOrderTotalCalculationService _orderTotalCalculationService;
        private readonly HttpContextBase _httpContext;
        private readonly IOrderProcessingService _orderProcessingService;
        private readonly IOrderService _orderService;
        private readonly ILogger _logger;
        private readonly ILocalizationService _localizationService;

        /// <summary>
        /// Created on first use by SetContext and kept for the life of this processor object; all
        /// of the members that read Context or Settings go through SetContext first, so they never
        /// see it null.
        /// </summary>
        private OgonePELVIVOPaymentSettingsService settingsservice;

        #endregion

        #region Ctor

        public OgonePELVIVOPaymentProcessor(ICurrencyService currencyService,
            CurrencySettings currencySettings,
            IWebHelper webHelper,
            ICheckoutAttributeParser checkoutAttributeParser,
            ITaxService taxService,
            IOrderTotalCalculationService orderTotalCalculationService,
            HttpContextBase httpContext,
            IOrderProcessingService orderProcessingService,
            IOrderService orderService,
            ILogger logger,
            ILocalizationService localizationService)
        {
            this._currencyService = currencyService;
            this._currencySettings = currencySettings;
            this._webHelper = webHelper;
            this._checkoutAttributeParser = checkoutAttributeParser;
            this._taxService = taxService;
            this._orderTotalCalculationService = orderTotalCalculationService;
            this._httpContext = httpContext;
            this._orderProcessingService = orderProcessingService;
            this._orderService = orderService;
            this._logger = logger;
            this._localizationService = localizationService;
        }

        /// <summary>
        /// Builds the settings service only once per processor: the context is created from this
        /// plugin object, and Resolve loads the matching settings before any caller reads Settings
        /// or Context.
        /// </summary>
        private void SetContext()
        {

            if (settingsservice == null)
            {
                settingsservice = new OgonePELVIVOPaymentSettingsService(new OgonePELVIVOContext(this));
                settingsservice.Resolve();
            }
        }

        #endregion
        #region Methods

        /// <summary>
        /// Process a payment
        /// </summary>
        /// <param name="processPaymentRequest">Payment info required for an order processing</param>
        /// <returns>Process payment result</returns>
        public ProcessPaymentResult ProcessPayment(ProcessPaymentRequest processPaymentRequest)
        {
            SetContext();

            // Redirect instances take no payment data at this point; the order is placed as
            // Pending and the customer is sent to the gateway later by PostProcessPayment.
            if (settingsservice.Context.InstanceType == InstanceTypes.OgoneRedirect || settingsservice.Context.InstanceType == InstanceTypes.PostFinanceRedirect)
            {
                var rr = new ProcessPaymentResult();
                rr.NewPaymentStatus = PaymentStatus.Pending;
                return rr;
            }

            var result = new ProcessPaymentResult();

            // The gateway reply must already be stored under "PaymentResponse" as a
            // NameValueCollection; it is copied, then the entry is removed so it does not travel
            // on with the request's other custom values.
            var res = (NameValueCollection)processPaymentRequest.CustomValues["PaymentResponse"];
            var nres = new NameValueCollection(res);
            processPaymentRequest.CustomValues.Remove("PaymentResponse");
            var resp = new EPaymentRequestInfo();
            resp.Parameters = nres;
            resp.HashKey = settingsservice.Settings.HashKey;

            // The reply's signature is checked with the configured hash key before any of its
            // fields are trusted for the follow-up call; on failure the result carries an error
            // and no request is sent.
            if (!EPaymentUtilities.ValidateRequest(resp))
            {
                result.AddError("Payment response could not be validated");
                return result;
            }

            var PAYID = resp.Parameters["PAYID"];
            var ORDERID = resp.Parameters["ORDERID"];
            var AMOUNT = resp.Parameters["AMOUNT"];
            // AMOUNT is parsed with the invariant culture, so "12.50" reads the same on any
            // server, then scaled to hundredths and rounded: "12.50" gives 1250.
            var amt = Math.Round((decimal.Parse(AMOUNT, System.Globalization.CultureInfo.InvariantCulture) * 100));
            var POSTDATA = "";
            var eInfo = new EPaymentPostInfo();
            eInfo.HashKey = settingsservice.Settings.HashKey;
            eInfo.Parameters.Add("PSPID", settingsservice.Settings.PSPID);
            eInfo.Parameters.Add("USERID", settingsservice.Settings.APIUser);
            eInfo.Parameters.Add("PSWD", settingsservice.Settings.APIPassword);
            eInfo.Parameters.Add("PAYID", PAYID);
            eInfo.Parameters.Add("orderID", ORDERID);
            eInfo.Parameters.Add("amount", amt.ToString());
            eInfo.Parameters.Add("operation", "SAS");
            eInfo.Parameters.Add("LicKey", settingsservice.Settings.LicenseKey);
            // InitializePost builds the signed PostData from Parameters and HashKey; if it returns
            // false, POSTDATA stays empty and the request below is still sent with an empty body.
            if (EPaymentUtilities.InitializePost(eInfo))
            {
                foreach (var kvp in eInfo.PostData)
                {
                    if (!string.IsNullOrEmpty(POSTDATA))
                    {
                        POSTDATA += "&";
                    }
                    // Keys and values are URL-encoded into a form body.
                    POSTDATA += HttpUtility.UrlEncode(kvp.Key) + "=" + HttpUtility.UrlEncode(kvp.Value);
                }
            }
            // Synchronous form POST to the maintenance API; ContentLength has to be set before
            // GetRequestStream, and ASCII is enough because the body is already URL-encoded.
            HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(settingsservice.Settings.APIUrl);
            ASCIIEncoding encoding = new ASCIIEncoding();
            byte[] data = encoding.GetBytes(POSTDATA);
            req.UserAgent = "Custom Agent";
            req.Method = "POST";
            req.KeepAlive = true;
            req.ContentType = "application/x-www-form-urlencoded";
            req.ContentLength = data.Length;
            Stream stream = req.GetRequestStream();
            stream.Write(data, 0, data.Length);
            stream.Close();
            HttpWebResponse resss = (HttpWebResponse)req.GetResponse();
            Stream res2 = resss.GetResponseStream();
            StreamReader sr = new StreamReader(res2, Encoding.UTF8);
            // The whole reply is loaded as XML before the response is closed, so the attributes
            // below are read from memory.
            XDocument xml = XDocument.Load(sr);
            resss.Close();
            // First requires at least one ncresponse element with a STATUS attribute, otherwise it
            // throws; NCERROR may be missing, in which case it is null and the check below treats
            // it as "0".
            var STS = (from a in xml.Descendants("ncresponse").Attributes("STATUS")
                       select a.Value).First();
            var NCERROR = (from a in xml.Descendants("ncresponse").Attributes("NCERROR")
                           select a.Value).FirstOrDefault();
            // The full XML reply is written to the log at information level for each direct-link
            // payment.
            _logger.Information(xml.ToString());

            // An error code, or status 0 (invalid or incomplete), 2 (authorisation refused) or 93
            // (payment refused), means the capture failed, so the order is not placed.
            if ((NCERROR ?? "0") != "0" || STS == "0" || STS == "2" || STS == "93")
            {
                result.AddError("Payment was refused by the gateway (status " + STS + ")");
                return result;
            }

            // Any other reply counts as at least Authorized; only 9 and 91 raise it to Paid, and 91
            // only when Status91Paid is set.
            result.NewPaymentStatus = PaymentStatus.Authorized;
            // The order id is kept as the authorization transaction id and the gateway's PAYID as
            // the authorization code, so both can be looked up on the order later.
            result.AuthorizationTransactionId = ORDERID;
            result.AuthorizationTransactionCode = PAYID;
            if (STS == "9" || (settingsservice.Settings.Status91Paid && STS == "91"))
            {
                result.NewPaymentStatus = PaymentStatus.Paid;
            }

            return result;
        }

        /// <summary>
        /// Gets a value indicating whether customers can complete a payment after order is placed but not completed (for redirection payment methods)
        /// </summary>
        /// <param name="order">Order</param>
        /// <returns>Result</returns>
        public bool CanRePostProcessPayment(Order order)
        {
            // Only redirect instances allow paying again for a placed order, and only once more
            // than 20 seconds have passed since it was created; direct-link instances always
            // return false.
            if (order == null)
                throw new ArgumentNullException("order");

            SetContext();

            if (settingsservice.Context.InstanceType == InstanceTypes.OgoneRedirect || settingsservice.Context.InstanceType == InstanceTypes.PostFinanceRedirect)
            {
                //let's ensure that at least 20 seconds passed after order is placed
                if ((DateTime.UtcNow - order.CreatedOnUtc).TotalSeconds > 20)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Process recurring payment
        /// </summary>
        /// <param name="processPaymentRequest">Payment info required for an order processing</param>
        /// <returns>Process payment result</returns>
        public ProcessPaymentResult ProcessRecurringPayment(ProcessPaymentRequest processPaymentRequest)
        {
            // Recurring payments are rejected here, matching RecurringPaymentType returning
            // NotSupported.
            var result = new ProcessPaymentResult();
            result.AddError("Recurring payment not supported");
            return result;
        }

        /// <summary>
        /// Post process payment (used by payment gateways that require redirecting to a third-party URL)
        /// </summary>
        /// <param name="postProcessPaymentRequest">Payment info required for an order processing</param>
        public void PostProcessPayment(PostProcessPaymentRequest postProcessPaymentRequest)
        {
            SetContext();

            // Direct-link instances are already settled in ProcessPayment, so there is nothing to
            // redirect to.
            if (settingsservice.Context.InstanceType == InstanceTypes.OgoneDirectLink || settingsservice.Context.InstanceType == InstanceTypes.PostFinanceDirectLink)
            {
                return;
            }

            var remotePostHelper = new RemotePost();
            remotePostHelper.FormName = "form1";
            remotePostHelper.Url = settingsservice.Settings.GatewayUrl;
            remotePostHelper.Method = "POST";

            var eInfo = new EPaymentPostInfo();
            eInfo.HashKey = settingsservice.Settings.HashKey;

            // Extra gateway parameters come from settings, one "name=value" per line; lines
            // without "=" are skipped, and the value runs to the end of the line.
            var packs = settingsservice.Settings.Parameters;
            string line;

            // Settings.Parameters must not be null, because StringReader needs a string; an empty
            // string yields no lines. Split with a limit of 2 keeps later "=" in the value:
            // "A=b=c" adds key "A" with value "b=c". These entries are added before the fixed
            // fields below.
            StringReader s = new StringReader(packs);

            while ((line = s.ReadLine()) != null)
            {
                if (line.Contains("="))
                {
                    var ss = line.Split(new[] { '=' }, 2);
                    eInfo.Parameters.Add(ss[0], ss[1]);
                }
            }


            var order = postProcessPaymentRequest.Order;

            var storeLocation = _webHelper.GetStoreLocation(false);

            var orderID = (order.Id).ToString();
            // Converts the order total with the rate stored on the order, so the amount sent is in
            // the customer's currency, matching the currency code added below.
            var amt = _currencyService.ConvertCurrency(order.OrderTotal, order.CurrencyRate);

            eInfo.Parameters.Add("PSPID", settingsservice.Settings.PSPID);
            eInfo.Parameters.Add("orderID", orderID);
            // Convert.ToInt32 rounds the decimal to the nearest integer, ties to even: 19.995
            // gives 1999.5, which becomes 2000. Totals above the int range make it throw.
            eInfo.Parameters.Add("amount", Convert.ToInt32(amt * 100).ToString());
            eInfo.Parameters.Add("currency", order.CustomerCurrencyCode);
            var languageService = EngineContext.Current.Resolve<ILanguageService>();
            // The customer's language must exist, because its LanguageCulture is read without a
            // null check.
            var language = languageService.GetLanguageById(order.CustomerLanguageId);
            eInfo.Parameters.Add("language", language.LanguageCulture);
            // All three return addresses point to the same handler, so accepted, declined and
            // failed payments come back to one endpoint.
            eInfo.Parameters.Add("accepturl", storeLocation + "Plugins/PaymentOgonePELVIVO/PDTHandler");
            eInfo.Parameters.Add("declineurl", storeLocation + "Plugins/PaymentOgonePELVIVO/PDTHandler");
            eInfo.Parameters.Add("exceptionurl", storeLocation + "Plugins/PaymentOgonePELVIVO/PDTHandler");
            eInfo.Parameters.Add("operation", "SAL");

            eInfo.Parameters.Add("COMPLUS", settingsservice.Context.InstanceName);
            eInfo.Parameters.Add("LicKey", settingsservice.Settings.LicenseKey);

            // Builds the query string from the signed fields; the check against "?" keeps the
            // ampersand off the first pair, giving "?PSPID=...&orderID=42&...". The same fields
            // are also added to the remote-post form, but the browser is sent on by the redirect.
            var q = "?";
            if (EPaymentUtilities.InitializePost(eInfo))
            {
                foreach (var kvp in eInfo.PostData)
                {
                    remotePostHelper.Add(kvp.Key, kvp.Value);
                    if (q != "?")
                    {
                        q += "&";
                    }
                    q += HttpUtility.UrlEncode(kvp.Key) + "=" + HttpUtility.UrlEncode(kvp.Value);
                }
                // Response.Redirect with only a URL ends the current response, so nothing after
                // this line runs in the request.
                _httpContext.Response.Redirect(settingsservice.Settings.GatewayUrl + q);
            }
            else
            {
                // When signing fails, the customer is sent to a fixed fallback address instead of
                // the gateway.
                _httpContext.Response.Redirect("http://payment-plugin.example");
            }

        }

        /// <summary>
        /// Gets a value indicating whether to hide this plugin on the payment methods list
        /// </summary>
        /// <param name="cart">Shopping cart</param>
        /// <returns>Result</returns>
        public bool HidePaymentMethod(IList<ShoppingCartItem> cart)
        {
            //you can put any logic here
            //for example, hide this payment method if all products in the cart are downloadable
            //or hide this payment method if current customer is from certain country
            return false;
        }

        /// <summary>
        /// Gets additional handling fee
        /// </summary>
        /// <param name="cart">Shopping cart</param>
        /// <returns>Additional handling fee</returns>
        public decimal GetAdditionalHandlingFee(IList<ShoppingCartItem> cart)
        {
            SetContext();
            // AdditionalFeePercentage decides whether AdditionalFee is read as a percentage of the
            // cart total or as a fixed amount.
            var result = this.CalculateAdditionalFee(_orderTotalCalculationService, cart,
                settingsservice.Settings.AdditionalFee, settingsservice.Settings.AdditionalFeePercentage);
            return result;
        }

        /// <summary>
        /// Captures payment
        /// </summary>
        /// <param name="capturePaymentRequest">Capture payment request</param>
        /// <returns>Capture payment result</returns>
        public CapturePaymentResult Capture(CapturePaymentRequest capturePaymentRequest)
        {
            var result = new CapturePaymentResult();
            result.AddError("Capture method not supported");
            return result;
        }

        /// <summary>
        /// Refunds a payment
        /// </summary>
        /// <param name="refundPaymentRequest">Request</param>
        /// <returns>Result</returns>
        public RefundPaymentResult Refund(RefundPaymentRequest refundPaymentRequest)
        {
            var result = new RefundPaymentResult();
            result.AddError("Refund method not supported");
            return result;
        }

        /// <summary>
        /// Voids a payment
        /// </summary>
        /// <param name="voidPaymentRequest">Request</param>
        /// <returns>Result</returns>
        public VoidPaymentResult Void(VoidPaymentRequest voidPaymentRequest)
        {
            var result = new VoidPaymentResult();
            result.AddError("Void method not supported");
            return result;
        }

        /// <summary>
        /// Cancels a recurring payment
        /// </summary>
        /// <param name="cancelPaymentRequest">Request</param>
        /// <returns>Result</returns>
        public CancelRecurringPaymentResult CancelRecurringPayment(CancelRecurringPaymentRequest cancelPaymentRequest)
        {
            var result = new CancelRecurringPaymentResult();
            result.AddError("Recurring payment not supported");
            return result;
        }

        /// <summary>
        /// Gets a route for provider configuration
        /// </summary>
        /// <param name="actionName">Action name</param>
        /// <param name="controllerName">Controller name</param>
        /// <param name="routeValues">Route values</param>
        public void GetConfigurationRoute(out string actionName, out string controllerName, out RouteValueDictionary routeValues)
        {


            SetContext();
            // The action name carries the instance name as a suffix, so each instance opens its
            // own configuration action on the shared controller; an instance named "X" uses
            // "ConfigureX".
            actionName = "Configure" + settingsservice.Context.InstanceName;
            controllerName = "PaymentOgonePELVIVO";
            // The Namespaces value limits controller lookup to this plugin's controllers, and the
            // null area keeps the route outside any MVC area.
            routeValues = new RouteValueDictionary()
            {
                {"Namespaces", "Nop.Plugin.Payments.OgonePELVIVO.Controllers"},
                {"area", null}
            };
        }

        /// <summary>
        /// Gets a route for payment info
        /// </summary>
        /// <param name="actionName">Action name</param>
        /// <param name="controllerName">Controller name</param>
        /// <param name="routeValues">Route values</param>
        public void GetPaymentInfoRoute(out string actionName, out string controllerName, out RouteValueDictionary routeValues)
        {
            SetContext();
            // Same suffix rule as the configuration route: an instance named "X" uses the
            // "PaymentInfoX" action.
            actionName = "PaymentInfo" + settingsservice.Context.InstanceName;
            controllerName = "PaymentOgonePELVIVO";
            routeValues = new RouteValueDictionary()
            {
                {"Namespaces", "Nop.Plugin.Payments.OgonePELVIVO.Controllers"},
                {"area", null}
            };
        }

        public Type GetControllerType()
        {
            return typeof(Controllers.PaymentOgonePELVIVOController);
        }

        public override void Install()
        {
            SetContext();

            // Ogone instances get the Ogone gateway and maintenance URLs, and every other instance
            // type gets the PostFinance ones; both URL sets point at test paths until changed in
            // configuration.
            if (settingsservice.Context.InstanceType == InstanceTypes.OgoneDirectLink || settingsservice.Context.InstanceType == InstanceTypes.OgoneRedirect)
            {
                settingsservice.Settings.GatewayUrl = "https://secure.ogone.com/ncol/test/orderstandard.asp";
                settingsservice.Settings.APIUrl = "https://secure.ogone.com/ncol/test/maintenancedirect.asp";
            }
            else
            {
                settingsservice.Settings.GatewayUrl = "https://e-payment.postfinance.ch/ncol/test/orderstandard.asp";
                settingsservice.Settings.APIUrl = "https://e-payment.postfinance.ch/ncol/test/maintenancedirect.asp";

            }
            settingsservice.Settings.PaymentMethods = "VISA,MasterCard,American Express,Diners Club,Maestro,PostFinance Card,PostFinance e-finance";
            settingsservice.Settings.CDNTemplates = true;
            settingsservice.Settings.Status91Paid = true;
            settingsservice.Settings.IframeEmbed = true;
            // Persists the defaults through the settings service before the locale strings are
            // written and the plugin is marked installed by base.Install.
            settingsservice.Save();

            //locales
            this.AddOrUpdatePluginLocaleResource("Plugins.Payments.OgonePELVIVO.Fields.Accepted", "Accepted");
            this.AddOrUpdatePluginLocaleResource("Plugins.Payments.OgonePELVIVO.Fields.Declined", "Declined");
            this.AddOrUpdatePluginLocaleResource("Plugins.Payments.OgonePELVIVO.Fields.Exception", "Exception");
            this.AddOrUpdatePluginLocaleResource("Plugins.Payments.PostFinancePELVIVO.Fields.RedirectionTip", "After you confirmed your order, you will be redirected to PostFinance to pay your order.");
            this.AddOrUpdatePluginLocaleResource("Plugins.Payments.OgonePELVIVO.Fields.RedirectionTip", "After you confirmed your order, you will be redirected to Ogone to pay your order.");
            this.AddOrUpdatePluginLocaleResource("Plugins.Payments.OgonePELVIVO.Fields.SelectPaymentInfo", "Please select a payment option and complete your payment information in the opened window.");
            this.AddOrUpdatePluginLocaleResource("Plugins.Payments.OgonePELVIVO.Fields.WaitingPaymentInfo", "Waiting your payment information has been received...");
            this.AddOrUpdatePluginLocaleResource("Plugins.Payments.OgonePELVIVO.Fields.AcceptedPaymentInfo", "Your payment information has been accepted.");
            this.AddOrUpdatePluginLocaleResource("Plugins.Payments.OgonePELVIVO.Fields.GatewayUrl", "Gateway URL");
            this.AddOrUpdatePluginLocaleResource("Plugins.Payments.OgonePELVIVO.Fields.GatewayUrl.Hint", "Enter the Gateway Url provided by Ogone/PostFinance.");
            this.AddOrUpdatePluginLocaleResource("Plugins.Payments.OgonePELVIVO.Fields.PSPID", "PSPID");
            this.AddOrUpdatePluginLocaleResource("Plugins.Payments.OgonePELVIVO.Fields.PSPID.Hint", "Enter the PSPID provided by Ogone/PostFinance.");
            this.AddOrUpdatePluginLocaleResource("Plugins.Payments.OgonePELVIVO.Fields.HashKey", "SHA-IN/SHA-OUT");
            this.AddOrUpdatePluginLocaleResource("Plugins.Payments.OgonePELVIVO.Fields.HashKey.Hint", "Enter the same SHA-IN/SHA-OUT pass phrase you entered in Ogone/PostFinance Backoffice.");
            this.AddOrUpdatePluginLocaleResource("Plugins.Payments.OgonePELVIVO.Fields.AdditionalFee", "Additional fee");
            this.AddOrUpdatePluginLocaleResource("Plugins.Payments.OgonePELVIVO.Fields.AdditionalFee.Hint", "Enter additional fee to charge your customers.");
            this.AddOrUpdatePluginLocaleResource("Plugins.Payments.OgonePELVIVO.Fields.AdditionalFeePercentage", "Additinal fee. Use percentage");
            this.AddOrUpdatePluginLocaleResource("Plugins.Payments.OgonePELVIVO.Fields.AdditionalFeePercentage.Hint", "Determines whether to apply a percentage additional fee to the order total. If not enabled, a fixed value is used.");
            this.AddOrUpdatePluginLocaleResource("Plugins.Payments.OgonePELVIVO.Fields.LicenseKey", "License Key");
            this.AddOrUpdatePluginLocaleResource("Plugins.Payments.OgonePELVIVO.Fields.LicenseKey.Hint", "Enter your License Key. Go to www.vendor.example to buy a License Key.");
            this.AddOrUpdatePluginLocaleResource("Plugins.Payments.OgonePELVIVO.Fields.Parameters", "Additional Parameters");
            this.AddOrUpdatePluginLocaleResource("Plugins.Payments.OgonePELVIVO.Fields.Parameters.Hint", "Enter additional Parameters supportet by Ogone/PostFinance row by row in the following form: <name>=<value>.");
            this.AddOrUpdatePluginLocaleResource("Plugins.Payments.OgonePELVIVO.Fields.APIUrl", "DirectLink Url");
            this.AddOrUpdatePluginLocaleResource("Plugins.Payments.OgonePELVIVO.Fields.APIUrl.Hint", "Enter the DirectLink maintenance Url provided by Ogone/PostFinance.");
            this.AddOrUpdatePluginLocaleResource("Plugins.Payments.OgonePELVIVO.Fields.APIUser", "DirectLink Account");
            this.AddOrUpdatePluginLocaleResource("Plugins.Payments.OgonePELVIVO.Fields.APIUser.Hint", "Enter the name of the DirectLink account configured in Ogone/PostFinance Backoffice.");
            this.AddOrUpdatePluginLocaleResource("Plugins.Payments.OgonePELVIVO.Fields.APIPassword", "DirectLink Password");
            this.AddOrUpdatePluginLocaleResource("Plugins.Payments.OgonePELVIVO.Fields.APIPassword.Hint", "Enter the password of the DirectLink account configured in Ogone/PostFinance Backoffice.");
            this.AddOrUpdatePluginLocaleResource("Plugins.Payments.OgonePELVIVO.Fields.CDNTemplates", "Templates from CDN");
            this.AddOrUpdatePluginLocaleResource("Plugins.Payments.OgonePELVIVO.Fields.CDNTemplates.Hint", "Check if you want to let Ogone/PostFinance load the templates from the cdn https://cdn.vendor.example.");
            this.AddOrUpdatePluginLocaleResource("Plugins.Payments.OgonePELVIVO.Fields.PaymentMethods", "Payment Methods");
            this.AddOrUpdatePluginLocaleResource("Plugins.Payments.OgonePELVIVO.Fields.PaymentMethods.Hint", "Enable/disable the payment methods users can select.");
            this.AddOrUpdatePluginLocaleResource("Plugins.Payments.OgonePELVIVO.Fields.Status91Paid", "Status 91 Paid");
            this.AddOrUpdatePluginLocaleResource("Plugins.Payments.OgonePELVIVO.Fields.Status91Paid.Hint", "Enable to mark order as paid when status 91 received.");
            this.AddOrUpdatePluginLocaleResource("Plugins.Payments.OgonePELVIVO.Fields.IframeEmbed", "Iframe Embed");
            this.AddOrUpdatePluginLocaleResource("Plugins.Payments.OgonePELVIVO.Fields.IframeEmbed.Hint", "Embed the Ogone/PostFinance site with a Iframe (Not supported for all payment methods they use redirection).");
            this.AddOrUpdatePluginLocaleResource("Plugins.Payments.OgonePELVIVO.Fields.SkipPaymentInfo", "Skip Payment Info");
            this.AddOrUpdatePluginLocaleResource("Plugins.Payments.OgonePELVIVO.Fields.SkipPaymentInfo.Hint", "Skip Payment Info");
            this.AddOrUpdatePluginLocaleResource("Plugins.Payments.OgonePELVIVODirectLink.PaymentMethodDescription", "You will be asked for payment information at the next step (processed by Ingenico)");
            this.AddOrUpdatePluginLocaleResource("Plugins.Payments.OgonePELVIVORedirect.PaymentMethodDescription", "You will be redirected to Ingenico site to complete the payment");
            this.AddOrUpdatePluginLocaleResource("Plugins.Payments.PostFinancePELVIVODirectLink.PaymentMethodDescription", "You will be asked for payment information at the next step (processed by PostFinance)");
            this.AddOrUpdatePluginLocaleResource("Plugins.Payments.PostFinancePELVIVORedirect.PaymentMethodDescription", "You will be redirected to PostFinance site to complete the payment");

            base.Install();
        }

        public override void Uninstall()
        {
            // Builds the context but deletes neither the settings nor the locale resources that
            // Install wrote; base.Uninstall does the platform-side removal.
            SetContext();

            base.Uninstall();
        }

        #endregion

        #region Properies

        /// <summary>
        /// Gets a value indicating whether capture is supported
        /// </summary>
        public bool SupportCapture
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Partial refunds are off like full refunds, since Refund always returns an error.
        /// </summary>
        public bool SupportPartiallyRefund => false;

        /// <summary>
        /// Gets a value indicating whether refund is supported
        /// </summary>
        public bool SupportRefund
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether void is supported
        /// </summary>
        public bool SupportVoid
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets a recurring payment type of payment method
        /// </summary>
        public RecurringPaymentType RecurringPaymentType
        {
            get
            {
                // Matches ProcessRecurringPayment and CancelRecurringPayment, which both return
                // errors.
                return RecurringPaymentType.NotSupported;
            }
        }

        /// <summary>
        /// Gets a payment method type
        /// </summary>
        public PaymentMethodType PaymentMethodType
        {
            get
            {
                SetContext();
                // Standard makes the platform call ProcessPayment with the collected reply;
                // Redirection makes it place the order first and then call PostProcessPayment to
                // send the customer away.
                if (settingsservice.Context.InstanceType == InstanceTypes.OgoneDirectLink || settingsservice.Context.InstanceType == InstanceTypes.PostFinanceDirectLink)
                {
                    return PaymentMethodType.Standard;
                }
                return PaymentMethodType.Redirection;
            }
        }

        /// <summary>
        /// Gets a value indicating whether we should display a payment information page for this plugin
        /// </summary>
        public bool SkipPaymentInfo
        {
            get
            {
                SetContext();
                return settingsservice.Settings.SkipPaymentInfo;
            }
        }

        public string PaymentMethodDescription
        {
            //return description of this payment method to be display on "payment method" checkout step. good practice is to make it localizable
            //for example, for a redirection payment method, description may be like this: "You will be redirected to PayPal site to complete the payment"
            get
            {
                SetContext();
                // Each of the four instance types reads its own localized description key written
                // by Install; any other type gets an empty string.
                if (settingsservice.Context.InstanceType == InstanceTypes.OgoneDirectLink)
                {
                    return _localizationService.GetResource("Plugins.Payments.OgonePELVIVODirectLink.PaymentMethodDescription");
                }
                if (settingsservice.Context.InstanceType == InstanceTypes.OgoneRedirect)
                {
                    return _localizationService.GetResource("Plugins.Payments.OgonePELVIVORedirect.PaymentMethodDescription");
                }
                if (settingsservice.Context.InstanceType == InstanceTypes.PostFinanceDirectLink)
                {
                    return _localizationService.GetResource("Plugins.Payments.PostFinancePELVIVODirectLink.PaymentMethodDescription");
                }
                if (settingsservice.Context.InstanceType == InstanceTypes.PostFinanceRedirect)
                {
                    return _localizationService.GetResource("Plugins.Payments.PostFinancePELVIVORedirect.PaymentMethodDescription");
                }
                return "";
            }
        }

        #endregion
    }
}
