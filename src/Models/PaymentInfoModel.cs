/*
 * Carries what the payment info view needs: iframe and mobile flags, a redirect URL and one
 * PaymentConfig per payment option.
 */
using Nop.Web.Framework;
using Nop.Web.Framework.Mvc;

using System.Collections.Generic;

namespace Nop.Plugin.Payments.OgonePELVIVO.Models
{
        public class PaymentInfoModel : BaseNopModel
        {
            public bool IframeEmbed { get; set; }
            public bool IsMobile { get; set; }
            public string RedirectUrl { get; set; }
            public List<PaymentConfig> paymentconfigs { get; set; }
        }

        public class PaymentConfig
        {
            public string Brand { get; set; }
            public string Class { get; set; }
            public string Pm { get; set; }
            public string Template { get; set; }
            public int FrameHeight { get; set; }
            /// <summary>
            /// A list of pairs rather than a dictionary keeps the pairs in order and allows
            /// repeated keys.
            /// </summary>
            public List<KeyValuePair<string, string>> postinfo { get; set; }
        }
}
