using Nop.Core.Configuration;
using Nop.Core.Domain.Payments;

namespace Nop.Plugin.Payments.OgonePELVIVO
{
    /// <summary>
    /// Settings for the PostFinance hosted-page variant. The members mirror the other three
    /// settings classes through IOgonePELVIVOPaymentSettings, so shared code can read any variant.
    /// </summary>
    public class PostFinanceRedirectPELVIVOPaymentSettings :  IOgonePELVIVOPaymentSettings, ISettings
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
        /// The fields from here on are not described by this class, and no rule is applied to them
        /// here.
        /// </summary>
        public string LicenseKey { get; set; }

        public string APIUrl { get; set; }

        public string APIUser { get; set; }

        public string APIPassword { get; set; }

        public bool CDNTemplates { get; set; }

        public string PaymentMethods { get; set; }

        /// <summary>
        /// Status91Paid, IframeEmbed and SkipPaymentInfo are per-variant switches stored alongside
        /// the rest of the settings.
        /// </summary>
        public bool Status91Paid { get; set; }
        public bool IframeEmbed { get; set; }
        public bool SkipPaymentInfo { get; set; }


    }
}
