/*
 * Places orders with each kind of variant and plays the gateway's side. Signed responses go
 * through the fixture's SHA-1 helper, and then the test reads Orders.json to check payment status,
 * transaction ids and notes. The shared installed shop sets each variant's HashKey to "phrase-"
 * plus the variant name, which is the pass phrase signed with by default. Orders pile up across
 * tests, so the checks read the last order written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using Nop.Core.Domain.Orders;
using Xunit;

namespace Nop.Plugin.Payments.OgonePELVIVO.Tests
{
    public class OrderTests : IClassFixture<InstalledShopFixture>
    {
        private readonly InstalledShopFixture shop;

        public OrderTests(InstalledShopFixture shop)
        {
            this.shop = shop;
            // Each test gets a new session on the shared shop, so carts from earlier tests are not
            // carried over.
            shop.NewSession();
        }

        /// <summary>
        /// Fills the cart, selects the variant, lets the gateway return a response (direct entry)
        /// and confirms; answers where the shopper is sent, or the page with its errors.
        /// </summary>
        private string PlaceOrder(string variant, string passPhrase = null, string transaction = null, string status = "5")
        {
            shop.Send("Home/AddToCart", "x", "");
            shop.Send("Checkout/PaymentMethod", "paymentMethod", "Payments." + variant);
            // The total is read from the Confirm page so the signed amount matches the cart.
            var total = Regex.Match(shop.Get("Checkout/Confirm"), @"total ([0-9.]+)").Groups[1].Value;
            // Redirect variants are called without a pass phrase. For them, no gateway response
            // comes before confirming.
            if (passPhrase != null)
                shop.Get("Plugins/PaymentOgonePELVIVO/Accept?" + InstalledShopFixture.Signed(passPhrase,
                    "orderID", transaction, "amount", total, "PAYID", "PAY-" + transaction, "STATUS", status, "COMPLUS", variant));
            var response = shop.Send("Checkout/Confirm", "x", "");
            // Redirects are not followed, so a successful confirm shows up as a Location header.
            // Otherwise the page body with its errors is returned.
            return response.Headers.Location?.ToString() ?? response.Content.ReadAsStringAsync().Result;
        }

        /// <summary>
        /// Places a direct-entry order while the DirectLink stand-in answers the given status.
        /// </summary>
        private string PlaceOrderCapturedWith(string directLinkStatus, string transaction)
        {
            // The finally block puts the default status "5" back even if placing the order throws,
            // so later orders on the shared fixture are not affected.
            shop.DirectLink.Status = directLinkStatus;
            try
            {
                return PlaceOrder("OgonePELVIVO", "phrase-OgonePELVIVO", transaction);
            }
            finally
            {
                shop.DirectLink.Status = "5";
            }
        }

        private string Gateway(string handler, string variant, string orderId, string status, string passPhrase = null)
        {
            // A pass phrase other than the configured "phrase-" plus variant produces a signature
            // the shop must reject. PAYID is fixed at 77.
            var response = shop.Send("Plugins/PaymentOgonePELVIVO/" + handler + "?" + InstalledShopFixture.Signed(passPhrase ?? "phrase-" + variant,
                "orderID", orderId, "STATUS", status, "PAYID", "77", "COMPLUS", variant));
            return response.Headers.Location?.ToString() ?? response.Content.ReadAsStringAsync().Result;
        }

        private List<Order> Orders()
        {
            return new JavaScriptSerializer().Deserialize<List<Order>>(shop.Data("Orders.json"));
        }

        private Order LastOrder()
        {
            var orders = Orders();
            // The last entry in Orders.json is the newest order. An empty list throws here.
            return orders[orders.Count - 1];
        }

        [Fact]
        public void DirectEntryOrderIsValidatedThenCapturedWithDirectLink()
        {
            // A response signed with the wrong phrase is rejected before any order is placed.
            Assert.Contains("Payment response could not be validated", PlaceOrder("OgonePELVIVO", "wrong phrase", "T0"));

            var completed = PlaceOrder("OgonePELVIVO", "phrase-OgonePELVIVO", "T1");
            Assert.Equal("/checkout/completed/" + LastOrder().Id, completed);
            Assert.Contains("payment status: Authorized", shop.Get(completed.Substring(1)));
            // The signed orderID becomes the authorization transaction id, and PAYID becomes the
            // transaction code.
            Assert.Equal("T1", LastOrder().AuthorizationTransactionId);
            Assert.Equal("PAY-T1", LastOrder().AuthorizationTransactionCode);

            // When DirectLink answers status 9, the order is stored as Paid instead of Authorized.
            PlaceOrderCapturedWith("9", "T2");
            Assert.Equal(Nop.Core.Domain.Payments.PaymentStatus.Paid, LastOrder().PaymentStatus);

            var placed = Orders().Count;
            // A refused capture (status 93) shows the error and writes no order, so the count
            // stays the same.
            Assert.Contains("Payment was refused by the gateway (status 93)", PlaceOrderCapturedWith("93", "T3"));
            Assert.Equal(placed, Orders().Count);
        }

        [Fact]
        public void RedirectOrderIsPendingUntilASignedPdtMarksItPaid()
        {
            Assert.Equal("http://payment-plugin.example/", PlaceOrder("OgoneRedirectPELVIVO"));
            var order = LastOrder();
            Assert.Equal(Nop.Core.Domain.Payments.PaymentStatus.Pending, order.PaymentStatus);

            // With a bad signature the PDT handler sends the shopper home and leaves the order
            // Pending.
            Assert.Equal("/", Gateway("PDTHandler", "OgoneRedirectPELVIVO", order.Id.ToString(), "9", "wrong phrase"));
            Assert.Equal(Nop.Core.Domain.Payments.PaymentStatus.Pending, LastOrder().PaymentStatus);

            Assert.Equal("/checkout/completed/" + order.Id, Gateway("PDTHandler", "OgoneRedirectPELVIVO", order.Id.ToString(), "9"));
            Assert.Equal(Nop.Core.Domain.Payments.PaymentStatus.Paid, LastOrder().PaymentStatus);
            // The accepted response is recorded in the first order note.
            Assert.Contains("STATUS:9", LastOrder().OrderNotes[0].Note);
        }

        [Fact]
        public void IpnMarksAPostFinanceDirectEntryOrderPaid()
        {
            PlaceOrder("PostFinancePELVIVO", "phrase-PostFinancePELVIVO", "PF1");
            Assert.Equal(Nop.Core.Domain.Payments.PaymentStatus.Authorized, LastOrder().PaymentStatus);
            // For a direct-entry order, the IPN is matched by the transaction id PF1, not the
            // order id, and answers with an empty body.
            Assert.Equal("", Gateway("IPNHandler", "PostFinancePELVIVO", "PF1", "9"));
            Assert.Equal(Nop.Core.Domain.Payments.PaymentStatus.Paid, LastOrder().PaymentStatus);
            Assert.Single(LastOrder().OrderNotes);
        }

        [Fact]
        public void Status91CountsAsPaidWhereConfiguredOrForARedirectOrder()
        {
            PlaceOrder("OgonePELVIVO", "phrase-OgonePELVIVO", "S91");
            // By default, status 91 leaves a direct-entry order Authorized.
            Gateway("IPNHandler", "OgonePELVIVO", "S91", "91");
            Assert.Equal(Nop.Core.Domain.Payments.PaymentStatus.Authorized, LastOrder().PaymentStatus);

            shop.Configure("OgonePELVIVO", "Status91Paid", "true");
            Gateway("IPNHandler", "OgonePELVIVO", "S91", "91");
            // The defaults are restored before the assertion, since the shop is shared.
            shop.Configure("OgonePELVIVO");
            Assert.Equal(Nop.Core.Domain.Payments.PaymentStatus.Paid, LastOrder().PaymentStatus);

            PlaceOrder("PostFinanceRedirectPELVIVO");
            // Configure left Status91Paid false for every variant, yet status 91 still marks the
            // redirect order Paid.
            Gateway("IPNHandler", "PostFinanceRedirectPELVIVO", LastOrder().Id.ToString(), "91");
            Assert.Equal(Nop.Core.Domain.Payments.PaymentStatus.Paid, LastOrder().PaymentStatus);
        }

        [Fact]
        public void OrderPaymentPageShowsTheStatusAndPostsAnOldRedirectOrderAgain()
        {
            PlaceOrder("PostFinanceRedirectPELVIVO");
            var id = LastOrder().Id;
            var page = shop.Get("OrderPaymentService/" + id);
            // A freshly placed redirect order shows its status and cannot be paid again yet.
            Assert.Contains("<p>Pending</p>", page);
            Assert.Contains("The order cannot be paid again.", page);

            var orders = Orders();
            // Backdating the order by one minute and rewriting Orders.json makes the same page
            // redirect to the gateway again.
            orders.Find(o => o.Id == id).CreatedOnUtc = DateTime.UtcNow.AddMinutes(-1);
            File.WriteAllText(Path.Combine(shop.Root, "App_Data", "Orders.json"), new JavaScriptSerializer().Serialize(orders));
            Assert.Equal("http://payment-plugin.example/", shop.Send("OrderPaymentService/" + id).Headers.Location.ToString());
        }

        [Fact]
        public void CancelOrderGoesHome()
        {
            Assert.Equal("/", shop.Location("Plugins/PaymentOgonePELVIVO/CancelOrder"));
        }
    }
}
