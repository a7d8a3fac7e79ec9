/*
 * Carries one payment instance's settings between the configuration view and the controller.
 * InstanceType is filled by the controller from the instance context, while the other fields
 * mirror the stored settings one for one and have localized display names.
 */
using System.Web.Mvc;
using Nop.Web.Framework;
using Nop.Web.Framework.Mvc;

namespace Nop.Plugin.Payments.OgonePELVIVO.Models
{
    public class ConfigurationModel : BaseNopModel
    {
        /// <summary>
        /// Has no display name attribute; the controller sets it from the context both before
        /// showing the form and after saving.
        /// </summary>
        public InstanceTypes InstanceType { get; set; }

        [NopResourceDisplayName("Plugins.Payments.OgonePELVIVO.Fields.GatewayUrl")]
        public string GatewayUrl { get; set; }

        [NopResourceDisplayName("Plugins.Payments.OgonePELVIVO.Fields.PSPID")]
        public string PSPID { get; set; }

        [NopResourceDisplayName("Plugins.Payments.OgonePELVIVO.Fields.HashKey")]
        public string HashKey { get; set; }

        [NopResourceDisplayName("Plugins.Payments.OgonePELVIVO.Fields.AdditionalFee")]
        public decimal AdditionalFee { get; set; }

        [NopResourceDisplayName("Plugins.Payments.OgonePELVIVO.Fields.AdditionalFeePercentage")]
        public bool AdditionalFeePercentage { get; set; }

        [NopResourceDisplayName("Plugins.Payments.OgonePELVIVO.Fields.LicenseKey")]
        public string LicenseKey { get; set; }

        /// <summary>
        /// Parsed one line at a time by AddPaymentMethod; only lines containing '=' are used, split
        /// at their first '='.
        /// </summary>
        [NopResourceDisplayName("Plugins.Payments.OgonePELVIVO.Fields.Parameters")]
        public string Parameters { get; set; }

        [NopResourceDisplayName("Plugins.Payments.OgonePELVIVO.Fields.APIUrl")]
        public string APIUrl { get; set; }

        [NopResourceDisplayName("Plugins.Payments.OgonePELVIVO.Fields.APIUser")]
        public string APIUser { get; set; }

        [NopResourceDisplayName("Plugins.Payments.OgonePELVIVO.Fields.APIPassword")]
        public string APIPassword { get; set; }

        [NopResourceDisplayName("Plugins.Payments.OgonePELVIVO.Fields.CDNTemplates")]
        public bool CDNTemplates { get; set; }

        /// <summary>
        /// AddPaymentMethod searches this text for each brand name, such as "VISA" or "Maestro".
        /// </summary>
        [NopResourceDisplayName("Plugins.Payments.OgonePELVIVO.Fields.PaymentMethods")]
        public string PaymentMethods { get; set; }

        /// <summary>
        /// When true, direct instances also treat gateway status "91" as paid; redirect instances
        /// always do.
        /// </summary>
        [NopResourceDisplayName("Plugins.Payments.OgonePELVIVO.Fields.Status91Paid")]
        public bool Status91Paid { get; set; }

        [NopResourceDisplayName("Plugins.Payments.OgonePELVIVO.Fields.IframeEmbed")]
        public bool IframeEmbed { get; set; }

        [NopResourceDisplayName("Plugins.Payments.OgonePELVIVO.Fields.SkipPaymentInfo")]
        public bool SkipPaymentInfo { get; set; }
    }
}
