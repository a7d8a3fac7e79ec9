/*
 * Drives checkout over HTTP against a shop with all four payment variants installed. It checks
 * which variants the payment-method list offers, how fees show, what the payment-info page holds
 * for each setting, how impersonation swaps in the redirect variant, and how the return pages and
 * CheckPaymentAuthorized behave. Every test shares one InstalledShopFixture through xUnit's class
 * fixture. Most tests that change activation, settings or impersonation put them back before
 * asserting, so a failed assertion does not leave the shared shop altered for the next test.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace Nop.Plugin.Payments.OgonePELVIVO.Tests
{
    public class CheckoutTests : IClassFixture<InstalledShopFixture>
    {
        private readonly InstalledShopFixture shop;

        public CheckoutTests(InstalledShopFixture shop)
        {
            this.shop = shop;
            // xUnit builds a new instance for each test, so this gives each test an empty cookie
            // session (no cart, no chosen method) while the installed shop is shared.
            shop.NewSession();
        }

        /// <summary>
        /// The chosen method is kept in the session cookie, so the PaymentInfo page fetched next
        /// renders for that variant.
        /// </summary>
        private string Select(string variant)
        {
            shop.Send("Checkout/PaymentMethod", "paymentMethod", "Payments." + variant);
            return shop.Get("Checkout/PaymentInfo");
        }

        [Fact]
        public void RedirectVariantIsHiddenWhileItsDirectEntryBrandIsOfferedOnceAllFourAreInstalled()
        {
            var list = shop.Get("Checkout/PaymentMethod");
            Assert.Contains("Ogone (DirectLink)</label> (Standard): You will be asked for payment information at the next step (processed by Ingenico)", list);
            Assert.Contains("PostFinance (DirectLink)</label> (Standard): You will be asked for payment information at the next step (processed by PostFinance)", list);
            // With all four installed, both redirect variants are left out of the list, not just
            // one of them.
            Assert.DoesNotContain("RedirectPELVIVO", list);

            // The list is read while OgonePELVIVO is inactive, and the variant is reactivated
            // before any assertion so later tests find it active.
            shop.Send("Admin/Activate", "systemName", "Payments.OgonePELVIVO", "active", "false");
            list = shop.Get("Checkout/PaymentMethod");
            shop.Send("Admin/Activate", "systemName", "Payments.OgonePELVIVO", "active", "true");
            Assert.Contains("Ogone (redirect)</label> (Redirection): You will be redirected to Ingenico site to complete the payment", list);
            // PostFinancePELVIVO stays active here, so its redirect variant is still not offered.
            Assert.DoesNotContain("Payments.PostFinanceRedirectPELVIVO", list);

            // The list is read after a restart with PostFinanceRedirectPELVIVO uninstalled. It is
            // reinstalled and the shop restarted again, which brings back the four-installed state
            // the other tests expect.
            shop.Send("Admin/Install", "systemName", "Payments.PostFinanceRedirectPELVIVO", "install", "false");
            shop.Restart();
            list = shop.Get("Checkout/PaymentMethod");
            shop.Send("Admin/Install", "systemName", "Payments.PostFinanceRedirectPELVIVO", "install", "true");
            shop.Restart();
            Assert.Contains("Payments.OgonePELVIVO", list);
            Assert.Contains("Payments.OgoneRedirectPELVIVO", list);
        }

        [Fact]
        public void FeeIsFixedOrAPercentageOfTheCartTotal()
        {
            // Ogone gets a fixed fee and PostFinance a 10 percent fee. Both are reset to the
            // defaults before any assertion.
            shop.Configure("OgonePELVIVO", "AdditionalFee", "2.50");
            shop.Configure("PostFinancePELVIVO", "AdditionalFee", "10", "AdditionalFeePercentage", "true");
            var list = shop.Get("Checkout/PaymentMethod");
            shop.Configure("OgonePELVIVO");
            shop.Configure("PostFinancePELVIVO");
            var total = decimal.Parse(Regex.Match(list, @"Cart total: ([0-9.]+)").Groups[1].Value);
            Assert.Contains("(processed by Ingenico),\n    fee 2.50", list);
            // The expected fee is worked out from the cart total shown on the page: a total of
            // 37.80 gives decimal.Round(3.78, 2), so the page must show "fee 3.78". The line break
            // and indent are part of the expected markup.
            Assert.Contains("(processed by PostFinance),\n    fee " + decimal.Round(total * 10 / 100, 2), list);
        }

        [Fact]
        public void PaymentInfoListsTheEnabledBrandsWithTheLocalOrTheCdnTemplate()
        {
            shop.Configure("OgonePELVIVO", "SkipPaymentInfo", "true");
            // Location works because redirects are not followed. Skipping the payment-info step
            // goes straight to Confirm, while PostFinance keeps the default and stops at
            // PaymentInfo.
            Assert.Equal("/Checkout/Confirm", shop.Location("Checkout/PaymentMethod", "paymentMethod", "Payments.OgonePELVIVO"));
            Assert.Equal("/Checkout/PaymentInfo", shop.Location("Checkout/PaymentMethod", "paymentMethod", "Payments.PostFinancePELVIVO"));

            // Configure posts the whole default form, so this call also sets SkipPaymentInfo back
            // to false.
            shop.Configure("OgonePELVIVO", "PaymentMethods", "VISA,Maestro", "CDNTemplates", "false", "IframeEmbed", "false");
            var page = Select("OgonePELVIVO");
            // The configured name "VISA" renders as class "Visa". Without CDN templates, the
            // template URL points at the plugin's own content folder.
            Assert.Contains("class=\"Visa\" data-template=\"" + shop.Url + "Plugins/Payments.OgonePELVIVO/Content/PaymentOgonePELVIVO/Templates/Vorlage3.html\"", page);
            Assert.Contains("class=\"Maestro\"", page);
            Assert.DoesNotContain("MasterCard", page);
            Assert.DoesNotContain("<iframe", page);
            Assert.DoesNotContain("type=\"hidden\"", page);
            // The local template must actually be served and contain the placeholder where the
            // payment form goes.
            Assert.Contains("$$$PAYMENT ZONE$$$", shop.Get("Plugins/Payments.OgonePELVIVO/Content/PaymentOgonePELVIVO/Templates/Vorlage3.html"));

            shop.Configure("OgonePELVIVO");
            page = Select("OgonePELVIVO");
            // The defaults turn CDN templates and iframe embedding back on, and the form action is
            // the GatewayUrl that Configure sets to the shop's own "gateway" path.
            Assert.Contains("action=\"" + shop.Url + "gateway\" class=\"Visa\" data-template=\"https://cdn.templates.example/ogonetemplates2/Vorlage.html\"", page);
            // The "PostFinance Card" brand from the default list renders as class PFCard with its
            // own template.
            Assert.Contains("class=\"PFCard\" data-template=\"https://cdn.templates.example/ogonetemplates2/Vorlage2.html\"", page);
            Assert.Contains("<iframe name=\"frameMaestro\" height=\"400\">", page);
        }

        [Fact]
        public void ImpersonatedCheckoutSwitchesToTheRedirectVariant()
        {
            // Sending stop=false starts impersonation. It is stopped again before asserting.
            shop.Send("Admin/Impersonate", "stop", "false");
            var page = Select("PostFinancePELVIVO");
            var confirm = shop.Get("Checkout/Confirm");
            shop.Send("Admin/Impersonate", "stop", "true");
            Assert.Contains("you will be redirected to PostFinance to pay your order.", page);
            Assert.Contains("Payment: PostFinance (redirect)", confirm);
            // Once impersonation has stopped, the same selection confirms as the direct-entry
            // variant.
            Select("PostFinancePELVIVO");
            Assert.Contains("Payment: PostFinance (DirectLink)", shop.Get("Checkout/Confirm"));
        }

        [Fact]
        public void ReturnPagesRenderAndCheckPaymentAuthorizedComparesTheKeptAmountWithTheCartTotal()
        {
            Select("OgonePELVIVO");
            // Before any Accept call, the kept amount does not match the cart and the status is 0.
            Assert.Equal("{\"status\":0}", shop.Get("Plugins/PaymentOgonePELVIVO/CheckPaymentAuthorized", "x", ""));
            var total = Regex.Match(shop.Get("Checkout/Confirm"), @"total ([0-9.]+)").Groups[1].Value;

            // An Accept whose amount equals the cart total makes the check answer 1. A later
            // Accept one unit higher replaces the kept amount, and the check drops back to 0.
            Assert.Contains("Accepted", shop.Get("Plugins/PaymentOgonePELVIVO/Accept?orderID=A1&amount=" + total));
            Assert.Equal("{\"status\":1}", shop.Get("Plugins/PaymentOgonePELVIVO/CheckPaymentAuthorized", "x", ""));
            shop.Get("Plugins/PaymentOgonePELVIVO/Accept?orderID=A1&amount=" + (decimal.Parse(total) + 1));
            Assert.Equal("{\"status\":0}", shop.Get("Plugins/PaymentOgonePELVIVO/CheckPaymentAuthorized", "x", ""));

            Assert.Contains("Declined", shop.Get("Plugins/PaymentOgonePELVIVO/Decline"));
            Assert.Contains("Exception", shop.Get("Plugins/PaymentOgonePELVIVO/Exception"));
            Assert.Contains("Waiting your payment information has been received...", shop.Get("Plugins/PaymentOgonePELVIVO/Loading"));
        }
    }
}
