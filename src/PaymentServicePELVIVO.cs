/*
 * Filters the active payment methods so that a redirect variant is hidden whenever its direct
 * counterpart is active. It first scans the base list to flag which direct variants are present.
 * It then removes matching redirect entries from that same list. For example, [OgonePELVIVO,
 * OgoneRedirectPELVIVO, PostFinanceRedirectPELVIVO] becomes [OgonePELVIVO,
 * PostFinanceRedirectPELVIVO].
 */
using System.Collections.Generic;
using Nop.Core.Configuration;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Services.Payments;
using Nop.Services.Orders;
using Nop.Core.Plugins;
using Nop.Core.Domain.Customers;
using Nop.Services.Configuration;
using Nop.Core.Infrastructure;

namespace Nop.Plugin.Payments.OgonePELVIVO
{
    class PaymentServicePELVIVO : PaymentService
    {
   

        public PaymentServicePELVIVO(PaymentSettings paymentSettings,
            IPluginFinder pluginFinder, ISettingService settingService,
            ShoppingCartSettings shoppingCartSettings)
            : base(paymentSettings, pluginFinder, settingService, shoppingCartSettings)
        {
        }

        public override IList<IPaymentMethod> LoadActivePaymentMethods(Customer customer = null, int storeId = 0, int filterByCountryId = 0)
        {
            var paymentmethods = base.LoadActivePaymentMethods(customer, storeId, filterByCountryId);
            bool OgoneFound = false;
            bool PostFinanceFound = false;

            foreach (var item in paymentmethods)
            {
                // The substrings do not match the redirect names, so only the direct variants set
                // these flags.
                if (item.PluginDescriptor.SystemName.Contains("OgonePELVIVO")) OgoneFound = true;
                if (item.PluginDescriptor.SystemName.Contains("PostFinancePELVIVO")) PostFinanceFound = true;
            }

            // The loop runs over a copy because removing items from a list while enumerating it
            // throws InvalidOperationException.
            foreach (var item in new List<IPaymentMethod>(paymentmethods))
            {
                if ((OgoneFound) && (item.PluginDescriptor.SystemName.Contains("OgoneRedirectPELVIVO")))
                {
                    // The removal changes the list returned by the base class, so that list must
                    // be mutable.
                    paymentmethods.Remove(item);
                }
                if ((PostFinanceFound) && (item.PluginDescriptor.SystemName.Contains("PostFinanceRedirectPELVIVO")))
                {
                    paymentmethods.Remove(item);
                }
            }
            return paymentmethods;
        }

    }
}
