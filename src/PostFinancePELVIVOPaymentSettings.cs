using Nop.Core.Configuration;
using Nop.Core.Domain.Payments;

namespace Nop.Plugin.Payments.OgonePELVIVO
{
    /// <summary>
    /// Settings for the PostFinance direct-entry variant. When it is active,
    /// PostFinanceRedirectPELVIVO is hidden at checkout.
    /// </summary>
    public class PostFinancePELVIVOPaymentSettings : IOgonePELVIVOPaymentSettings, ISettings
    {
        /// <summary>
        /// Gets or sets value of gateway URL
        /// </summary>
        public string GatewayUrl { get; set; }

        /// <summary>
        /// Gets or sets value of PSPID
        /// </summary>
        public string PSPID { get; set; }

        /// <summary>
        /// Gets or sets value of Passphrase
        /// </summary>
        public string HashKey { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the additional fee is a percentage
        /// </summary>
        public bool AdditionalFeePercentage { get; set; }

        /// <summary>
        /// Gets or sets value of additioal fee
        /// </summary>
        public decimal AdditionalFee { get; set; }

        /// <summary>
        /// Gets or sets value of additional parameters
        /// </summary>
        public string Parameters { get; set; }
       
        /// <summary>
        /// These members match the other settings classes field for field; adding one means adding
        /// it to all four.
        /// </summary>
        public string LicenseKey { get; set; }

        public string APIUrl { get; set; }

        public string APIUser { get; set; }

        public string APIPassword { get; set; }

        public bool CDNTemplates { get; set; }

        public string PaymentMethods { get; set; }
        
        /// <summary>
        /// These flags are stored per variant, like the ones above.
        /// </summary>
        public bool Status91Paid { get; set; }
        public bool IframeEmbed { get; set; }
        public bool SkipPaymentInfo { get; set; }

    }
}
