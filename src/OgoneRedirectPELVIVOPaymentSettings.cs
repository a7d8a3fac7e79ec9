using Nop.Core.Configuration;
using Nop.Core.Domain.Payments;

namespace Nop.Plugin.Payments.OgonePELVIVO
{
    /// <summary>
    /// Settings for the Ogone hosted-page variant. They are kept separate from the direct-entry
    /// settings so that each installed variant stores its own credentials and fees.
    /// </summary>
    public class OgoneRedirectPELVIVOPaymentSettings :  IOgonePELVIVOPaymentSettings, ISettings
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
        /// As in the other variants, these members have no description here, and nothing in this
        /// class validates them.
        /// </summary>
        public string LicenseKey { get; set; }

        public string APIUrl { get; set; }

        public string APIUser { get; set; }

        public string APIPassword { get; set; }

        public bool CDNTemplates { get; set; }

        public string PaymentMethods { get; set; }

        /// <summary>
        /// These flags are stored for each variant independently, so changing one variant does not
        /// affect the others.
        /// </summary>
        public bool Status91Paid { get; set; }
        public bool IframeEmbed { get; set; }
        public bool SkipPaymentInfo { get; set; }

    }
}
