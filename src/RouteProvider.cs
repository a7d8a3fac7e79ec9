/*
 * Registers nine named routes that all lead to actions of a single controller. Eight of them use
 * fixed paths under the plugin's own URL prefix. The order-payment route sits at the top level and
 * reads a numeric id from the path. No state is kept, and nothing depends on the order in which
 * the routes are added here.
 */
using System.Web.Mvc;
using System.Web.Routing;
using Nop.Web.Framework.Mvc.Routes;

namespace Nop.Plugin.Payments.OgonePELVIVO
{
    /// <summary>
    /// Maps the plugin's fixed URLs onto the PaymentOgonePELVIVO controller so the payment service
    /// and shop pages can reach its actions. The namespace argument on each route keeps a
    /// controller of the same name in another assembly from being picked.
    /// </summary>
    public class RouteProvider : IRouteProvider
    {
        /// <summary>
        /// Route names must be unique within the collection, because adding a duplicate name
        /// throws. Renaming or copying an entry here must keep each name distinct. None of the
        /// routes has an id default, so a URL like OrderPaymentService/ with no number does not
        /// match. The \d+ constraint is checked against the whole segment: OrderPaymentService/42
        /// matches with id "42", while OrderPaymentService/42a or OrderPaymentService/abc fall
        /// through to later routes.
        /// </summary>
        public void RegisterRoutes(RouteCollection routes)
        {
            // PDT handler
            routes.MapRoute("Plugin.Payments.OgonePELVIVO.PDTHandler",
                 "Plugins/PaymentOgonePELVIVO/PDTHandler",
                 new { controller = "PaymentOgonePELVIVO", action = "PDTHandler" },
                 new[] { "Nop.Plugin.Payments.OgonePELVIVO.Controllers" }
            );

            // IPN handler
            routes.MapRoute("Plugin.Payments.OgonePELVIVO.IPNHandler",
                 "Plugins/PaymentOgonePELVIVO/IPNHandler",
                 new { controller = "PaymentOgonePELVIVO", action = "IPNHandler" },
                 new[] { "Nop.Plugin.Payments.OgonePELVIVO.Controllers" }
            );

            // CancelOrder controller
            routes.MapRoute("Plugin.Payments.OgonePELVIVO.CancelOrder",
                 "Plugins/PaymentOgonePELVIVO/CancelOrder",
                 new { controller = "PaymentOgonePELVIVO", action = "CancelOrder" },
                 new[] { "Nop.Plugin.Payments.OgonePELVIVO.Controllers" }
            );

            // Loading controller
            routes.MapRoute("Plugin.Payments.OgonePELVIVO.Loading",
                 "Plugins/PaymentOgonePELVIVO/Loading",
                 new { controller = "PaymentOgonePELVIVO", action = "Loading" },
                 new[] { "Nop.Plugin.Payments.OgonePELVIVO.Controllers" }
            );

            // Accept controller
            routes.MapRoute("Plugin.Payments.OgonePELVIVO.Accept",
                 "Plugins/PaymentOgonePELVIVO/Accept",
                 new { controller = "PaymentOgonePELVIVO", action = "Accept" },
                 new[] { "Nop.Plugin.Payments.OgonePELVIVO.Controllers" }
            );

            // Decline controller
            routes.MapRoute("Plugin.Payments.OgonePELVIVO.Decline",
                 "Plugins/PaymentOgonePELVIVO/Decline",
                 new { controller = "PaymentOgonePELVIVO", action = "Decline" },
                 new[] { "Nop.Plugin.Payments.OgonePELVIVO.Controllers" }
            );

            // Exception controller
            routes.MapRoute("Plugin.Payments.OgonePELVIVO.Exception",
                 "Plugins/PaymentOgonePELVIVO/Exception",
                 new { controller = "PaymentOgonePELVIVO", action = "Exception" },
                 new[] { "Nop.Plugin.Payments.OgonePELVIVO.Controllers" }
            );

            // CheckPaymentAuthorized controller
            routes.MapRoute("Plugin.Payments.OgonePELVIVO.CheckPaymentAuthorized",
                 "Plugins/PaymentOgonePELVIVO/CheckPaymentAuthorized",
                 new { controller = "PaymentOgonePELVIVO", action = "CheckPaymentAuthorized" },
                 new[] { "Nop.Plugin.Payments.OgonePELVIVO.Controllers" }
            );

            // OrderPayment controller
            routes.MapRoute("Plugin.Payments.OgonePELVIVO.OrderPayment",
                 "OrderPaymentService/{id}",
                 new { controller = "PaymentOgonePELVIVO", action = "OrderPayment" },
                 new { id = @"\d+" },
                 new[] { "Nop.Plugin.Payments.OgonePELVIVO.Controllers" }
            );
        }
        /// <summary>
        /// This is a constant zero. Routes are tried in the order they were registered and the
        /// first match wins, so changing this value moves these routes before or after those of
        /// other providers. That matters most for the top-level OrderPaymentService path.
        /// </summary>
        public int Priority
        {
            get { return 0; }
        }
    }
}
