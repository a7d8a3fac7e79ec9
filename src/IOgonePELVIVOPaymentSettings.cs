using Nop.Core.Configuration;

namespace Nop.Plugin.Payments.OgonePELVIVO
{
    //internal for this project
    internal interface IOgonePELVIVOPaymentSettings : ISettings
    {
        /// <summary>
        /// Gets or sets an additional fee
        /// </summary>
        decimal AdditionalFee { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to "additional fee" is specified as percentage. true - percentage, false - fixed value.
        /// </summary>
        bool AdditionalFeePercentage { get; set; }

        /// <summary>
        /// Gets or sets the gateway URL for redirectURL 
        /// </summary>
        string GatewayUrl { get; set; }

        /// <summary>
        /// Gets or sets the Ogone HashKey
        /// </summary>
        string HashKey { get; set; }

        /// <summary>
        /// Gets or sets the Ogone license key
        /// </summary>
        string LicenseKey { get; set; }

        /// <summary>
        /// Gets or sets the additional parameters
        /// </summary>
        string Parameters { get; set; }

        /// <summary>
        /// Gets or sets the PSPID 
        /// </summary>
        string PSPID { get; set; }

        /// <summary>
        /// Gets or sets the Api by Ogone (DirectLink) 
        /// </summary>
        string APIUrl { get; set; }

        /// <summary>
        /// Gets or sets the User for the API 
        /// </summary>
        string APIUser { get; set; }

        /// <summary>
        /// Gets or sets the password for the API 
        /// </summary>
        string APIPassword { get; set; }

        /// <summary>
        /// Gets or sets whether Templates should downloaded from cdn 
        /// </summary>
        bool CDNTemplates { get; set; }

        /// <summary>
        /// Stored as one string, so any list of methods must be packed into and parsed back from a
        /// single value.
        /// </summary>
        string PaymentMethods { get; set; }

        /// <summary>
        /// Read as a switch for whether status 91 from the service counts as paid.
        /// </summary>
        bool Status91Paid { get; set; }

        /// <summary>
        /// Settings are persisted by property name, so renaming any of these members orphans values
        /// already saved for a store.
        /// </summary>
        bool IframeEmbed { get; set; }

        /// <summary>
        /// Read as a switch for skipping the payment info step during checkout.
        /// </summary>
        bool SkipPaymentInfo { get; set; }
    }
}
