/*
 * Checks installing, configuring, validating and uninstalling variants one at a time on a shop
 * that starts with nothing installed. Settings and locale strings are read straight from the JSON
 * files in App_Data, which shows what each step stored.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace Nop.Plugin.Payments.OgonePELVIVO.Tests
{
    public class ConfigurationTests
    {
        [Fact]
        public void InstallConfigureAndUninstallEachVariantAlone()
        {
            // A fresh ShopFixture rather than the shared installed one, so no variant is installed
            // at the start. Disposing it deletes the web root.
            using (var shop = new ShopFixture())
            {
                shop.Send("Admin/Install", "systemName", "Payments.PostFinanceRedirectPELVIVO", "install", "true");
                // Installing only PostFinanceRedirectPELVIVO writes its defaults, including the
                // test gateway URL and Status91Paid True, and no OgonePELVIVO settings.
                Assert.Contains("\"PostFinanceRedirectPELVIVOPaymentSettings.GatewayUrl\":\"https://e-payment.postfinance.ch/ncol/test/orderstandard.asp\"", shop.Data("Settings.json"));
                Assert.Contains("\"PostFinanceRedirectPELVIVOPaymentSettings.Status91Paid\":\"True\"", shop.Data("Settings.json"));
                Assert.DoesNotContain("\"OgonePELVIVOPaymentSettings.", shop.Data("Settings.json"));
                // The locale strings are keyed under OgonePELVIVO even though only the PostFinance
                // redirect variant is installed.
                Assert.Contains("\"Plugins.Payments.OgonePELVIVO.Fields.HashKey\":\"SHA-IN/SHA-OUT\"", shop.Data("Locales.json"));
                shop.Send("Admin/Install", "systemName", "Payments.OgonePELVIVO", "install", "true");
                Assert.Contains("\"OgonePELVIVOPaymentSettings.APIUrl\":\"https://secure.ogone.com/ncol/test/maintenancedirect.asp\"", shop.Data("Settings.json"));

                shop.Configure("OgonePELVIVO", "PSPID", "ogone-shop", "AdditionalFee", "1.50");
                Assert.Contains("\"OgonePELVIVOPaymentSettings.PSPID\":\"ogone-shop\"", shop.Data("Settings.json"));
                // Settings are kept per variant: configuring Ogone leaves the other variant's
                // PSPID empty.
                Assert.Contains("\"PostFinanceRedirectPELVIVOPaymentSettings.PSPID\":\"\"", shop.Data("Settings.json"));

                // A non-numeric fee fails validation and the whole form is rejected, so the new
                // PSPID is not saved either.
                Assert.Contains("field-validation-error", shop.Configure("OgonePELVIVO", "PSPID", "changed", "AdditionalFee", "abc"));
                Assert.Contains("\"OgonePELVIVOPaymentSettings.PSPID\":\"ogone-shop\"", shop.Data("Settings.json"));

                // After a restart the configure page shows the values read back from the settings
                // file.
                shop.Restart();
                var page = shop.Get("Admin/Configure?systemName=Payments.OgonePELVIVO");
                Assert.Contains("<label for=\"PSPID\">PSPID</label>", page);
                Assert.Matches("id=\"PSPID\" name=\"PSPID\" type=\"text\" value=\"ogone-shop\"", page);
                Assert.Matches("id=\"AdditionalFee\" name=\"AdditionalFee\" type=\"text\" value=\"1.50\"", page);

                shop.Send("Admin/Install", "systemName", "Payments.OgonePELVIVO", "install", "false");
                // Uninstalling Ogone leaves only the PostFinance redirect variant listed in
                // InstalledPlugins.txt.
                Assert.Equal("Payments.PostFinanceRedirectPELVIVO", shop.Data("InstalledPlugins.txt").Trim());
                Assert.Matches(new Regex(@"\(Payments.OgonePELVIVO\)</td>\s*<td>not installed"), shop.Get("Admin/Plugins"));
            }
        }
    }
}
