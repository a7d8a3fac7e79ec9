/*
 * Swaps the platform's payment service for PaymentServicePELVIVO, but only when all four plugin
 * variants are installed and the set of payment service classes found allows it. Register resolves
 * the single IPluginFinder class, creates it with Activator and stores it with the found
 * IPaymentService types in fields. PluginInstalled and IsSaveToRegister read those fields, so they
 * only work after Register has set them.
 */
using Autofac;
using System.Collections.Generic;
using System.Linq;
using Nop.Core.Configuration;
using Nop.Core.Infrastructure;
using Nop.Core.Infrastructure.DependencyManagement;
using Nop.Services.Payments;
using System;
using Nop.Core.Plugins;

namespace Nop.Plugin.Payments.OgonePELVIVO
{
    /// <summary>
    /// Dependency registrar
    /// </summary>
    public class DependencyRegistrar : IDependencyRegistrar
    {
        private IPluginFinder pluginfinder;
        private IEnumerable<Type> paymentservices;

        /// <summary>
        /// True only when a descriptor is returned for the name and its Installed flag is set; a
        /// missing plugin gives false.
        /// </summary>
        private bool PluginInstalled(string systemName)
        {
            var pluginDescriptor = pluginfinder.GetPluginDescriptorBySystemName(systemName, LoadPluginsMode.InstalledOnly);
            if (pluginDescriptor != null && pluginDescriptor.Installed)
                return true;
            return false;
        }
        private bool IsSaveToRegister()
        {
            // Exactly two implementations is accepted as is. With three, the third must be the
            // PaymentDirector type and its plugin must not be installed. Any other count, such as
            // four, gives false.
            if (paymentservices.Count() == 2) return true;

            if (paymentservices.Count() == 3)
            {
                if (paymentservices.Count(s => s.Name.Contains("PaymentDirectorPaymentService")) == 1 &&
                !PluginInstalled("NopTools.PaymentDirector"))
                    return true;
            }


            return false;
        }

        /// <summary>
        /// Register services and interfaces
        /// </summary>
        /// <param name="builder">Container builder</param>
        /// <param name="typeFinder">Type finder</param>
        /// <param name="config">Config</param>
        public void Register(ContainerBuilder builder, ITypeFinder typeFinder, NopConfig config)
        {
            var pluginf = typeFinder.FindClassesOfType<IPluginFinder>(true);
            // Zero or several IPluginFinder classes leave registration untouched.
            if (pluginf.Count() == 1)
            {
                paymentservices = typeFinder.FindClassesOfType<IPaymentService>(true);

                // This needs a parameterless constructor on the found class.
                pluginfinder = Activator.CreateInstance(pluginf.First()) as IPluginFinder;

                // All four variant names must be installed; with three of four, the base payment
                // service stays in place.
                if (PluginInstalled("Payments.OgonePELVIVO") &&
                PluginInstalled("Payments.OgoneRedirectPELVIVO") &&
                PluginInstalled("Payments.PostFinancePELVIVO") &&
                PluginInstalled("Payments.PostFinanceRedirectPELVIVO") &&
                IsSaveToRegister()
                    )
                    builder.RegisterType<PaymentServicePELVIVO>().As<IPaymentService>().InstancePerLifetimeScope();

            }
        }

        /// <summary>
        /// Order of this dependency registrar implementation
        /// </summary>
        public int Order { get { return 10; } }
    }
}
