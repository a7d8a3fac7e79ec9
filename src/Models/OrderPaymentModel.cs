/*
 * Holds a message and a re-post flag for an order's payment view.
 */
using Nop.Web.Framework.Mvc;

namespace Nop.Plugin.Payments.OgonePELVIVO.Models
{
    public class OrderPaymentModel : BaseNopModel
    {
        public string Message { get; set; }
        public bool CanRePostProcessPayment { get; set; }
        
    }
}
