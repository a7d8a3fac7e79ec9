/*
 * Holds the stored gateway addresses, credentials, fee rules and display options for one payment
 * instance; the processor reads and saves them through its settings service.
 */
using Nop.Core.Configuration;

namespace Nop.Plugin.Payments.OgonePELVIVO
{
    /// <summary>
    /// Persisted gateway settings for one payment instance, read and saved through
    /// OgonePELVIVOPaymentSettingsService.
    /// </summary>
    public class OgonePELVIVOPaymentSettings : ISettings, IOgonePELVIVOPaymentSettings
    {
        public string GatewayUrl { get; set; }

        public string PSPID { get; set; }

        public string HashKey { get; set; }

        public bool AdditionalFeePercentage { get; set; }

        public decimal AdditionalFee { get; set; }
        /// <summary>
        /// Free text with one "name=value" per line, sent to the gateway as extra fields on
        /// redirect payments.
        /// </summary>
        public string Parameters { get; set; }
        public string LicenseKey { get; set; }
        public string APIUrl { get; set; }
        public string APIUser { get; set; }
        public string APIPassword { get; set; }

        public bool CDNTemplates { get; set; }

        public string PaymentMethods { get; set; }

        /// <summary>
        /// When set, a gateway status of 91 marks direct-link orders as Paid rather than
        /// Authorized.
        /// </summary>
        public bool Status91Paid { get; set; }

        public bool IframeEmbed { get; set; }

        public bool SkipPaymentInfo { get; set; }
    }
}
