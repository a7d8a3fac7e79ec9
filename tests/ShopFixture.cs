/*
 * Hosts the example shop on a new temporary web root. It gives helpers to act as admin, shopper
 * and gateway over one HttpClient, plus a DirectLinkServer whose URL is set as APIUrl. Restart
 * replaces the running ShopServer on the same root, so what is stored in App_Data survives while
 * the cookie session does not. InstalledShopFixture adds installing and configuring all four
 * variants. Test parallelization is off for the whole assembly, so only one test uses these
 * servers at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using DirectLink;
using Shop;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Nop.Plugin.Payments.OgonePELVIVO.Tests
{
    /// <summary>
    /// The example shop on a new web root, as a shop admin, a shopper and the gateway reach it.
    /// </summary>
    public class ShopFixture : IDisposable
    {
        /// <summary>
        /// These are the four variant names without the "Payments." prefix that system names carry.
        /// </summary>
        public static readonly string[] Variants = { "OgonePELVIVO", "PostFinancePELVIVO", "OgoneRedirectPELVIVO", "PostFinanceRedirectPELVIVO" };
        /// <summary>
        /// Each fixture gets its own temporary root, which Dispose deletes.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "shop-" + Guid.NewGuid().ToString("N"));
        public readonly DirectLinkServer DirectLink = new DirectLinkServer(0);
        private ShopServer shop;
        private HttpClient client;

        public ShopFixture()
        {
            Restart();
        }

        public string Url { get { return shop.Url; } }

        public void Restart()
        {
            // The new server uses the same Root on a free port, so settings, installed plugins and
            // orders carry over.
            shop?.Dispose();
            shop = new ShopServer(Root, DirectLinkServer.FreePort());
            NewSession();
        }

        public void NewSession()
        {
            // Redirects are not followed, so tests can read Location headers. The cookie container
            // keeps the shop session between calls.
            client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false });
        }

        public HttpResponseMessage Send(string path, params string[] form)
        {
            // The form is read as name/value pairs, and an odd last element is dropped. An empty
            // form sends a GET, so tests pass a dummy pair such as "x","" to force a POST.
            var content = form.Length == 0 ? null : new FormUrlEncodedContent(Enumerable.Range(0, form.Length / 2)
                .Select(i => new KeyValuePair<string, string>(form[2 * i], form[2 * i + 1])));
            return client.SendAsync(new HttpRequestMessage(content == null ? HttpMethod.Get : HttpMethod.Post, Url + path) { Content = content }).Result;
        }

        public string Get(string path, params string[] form)
        {
            return Send(path, form).Content.ReadAsStringAsync().Result;
        }

        public string Location(string path, params string[] form)
        {
            // This is null when the response is not a redirect.
            return Send(path, form).Headers.Location?.ToString();
        }

        public string Data(string file)
        {
            var path = Path.Combine(Root, "App_Data", file);
            // A missing file reads as an empty string.
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        public string Configure(string variant, params string[] values)
        {
            // The whole default form is posted on every call, so Configure(variant) alone resets a
            // variant to these values and any named value overrides just that field.
            var form = new Dictionary<string, string>
            {
                { "GatewayUrl", Url + "gateway" }, { "PSPID", "shop" }, { "HashKey", "phrase-" + variant }, { "AdditionalFee", "0" },
                { "AdditionalFeePercentage", "false" }, { "LicenseKey", "" }, { "Parameters", "" }, { "APIUrl", DirectLink.Url },
                { "APIUser", "api" }, { "APIPassword", "secret" }, { "CDNTemplates", "true" }, { "IframeEmbed", "true" },
                { "PaymentMethods", "VISA,MasterCard,Maestro,PostFinance Card" }, { "Status91Paid", "false" }, { "SkipPaymentInfo", "false" }
            };
            // The overrides are read as pairs. An odd count throws at values[i + 1].
            for (var i = 0; i < values.Length; i += 2)
                form[values[i]] = values[i + 1];
            // The page is returned so tests can look for validation errors.
            return Get("Admin/Configure?systemName=Payments." + variant, form.SelectMany(p => new[] { p.Key, p.Value }).ToArray());
        }

        /// <summary>
        /// A gateway response with its SHA-1 signature: the parameters that have a value, sorted by
        /// upper-case name, each as NAME=value followed by the pass phrase.
        /// </summary>
        public static string Signed(string passPhrase, params string[] pairs)
        {
            var parameters = Enumerable.Range(0, pairs.Length / 2).Select(i => new { Name = pairs[2 * i], Value = pairs[2 * i + 1] }).ToList();
            // Empty values are left out of the signed text but still sent. For example,
            // orderID=T1, STATUS=5 and phrase p sign "ORDERID=T1pSTATUS=5p", because the ordinal
            // sort puts ORDERID before STATUS.
            var text = string.Concat(parameters.Where(p => p.Value != "").OrderBy(p => p.Name.ToUpperInvariant(), StringComparer.Ordinal)
                .Select(p => p.Name.ToUpperInvariant() + "=" + p.Value + passPhrase));
            var sign = string.Concat(SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("X2")));
            // The query keeps the names as given and escapes the values. The 40-character hex
            // SHASIGN goes last.
            return string.Join("&", parameters.Select(p => p.Name + "=" + Uri.EscapeDataString(p.Value))) + "&SHASIGN=" + sign;
        }

        public void Dispose()
        {
            // Both servers are stopped before the root directory is deleted.
            shop.Dispose();
            DirectLink.Dispose();
            Directory.Delete(Root, true);
        }
    }

    /// <summary>
    /// The shop with all four variants installed and configured, after a restart.
    /// </summary>
    public class InstalledShopFixture : ShopFixture
    {
        public InstalledShopFixture()
        {
            // All four are installed first and then configured, and the restart starts the shop
            // with all of them in place and a new session.
            foreach (var variant in Variants)
                Send("Admin/Install", "systemName", "Payments." + variant, "install", "true");
            foreach (var variant in Variants)
                Configure(variant);
            Restart();
        }
    }
}
