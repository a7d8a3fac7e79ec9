/*
 * Loads, saves and deletes the stored settings of one payment instance, choosing the concrete
 * settings class from the context's InstanceType. The constructor creates an empty object of that
 * class and Resolve replaces it with the stored one; Save and DeleteSettings use the same class,
 * so Settings must hold that type when they run.
 */
using Nop.Core.Infrastructure;
using Nop.Services.Configuration;

namespace Nop.Plugin.Payments.OgonePELVIVO
{
    class OgonePELVIVOPaymentSettingsService
    {
        /// <summary>
        /// Obtained from the engine's container in the constructor rather than being injected.
        /// </summary>
        private ISettingService settingsService;

        public IOgonePELVIVOPaymentSettings Settings { get; set; }
        public OgonePELVIVOContext Context { get; set; }

        /// <summary>
        /// Each InstanceType maps to one settings class; for any other value Settings stays null.
        /// </summary>
        public OgonePELVIVOPaymentSettingsService(OgonePELVIVOContext context)
        {
            Context = context;
            settingsService= EngineContext.Current.Resolve<ISettingService>();
            if (Context.InstanceType == InstanceTypes.OgoneDirectLink)
            {
                Settings = new OgonePELVIVOPaymentSettings();
            }
            if (Context.InstanceType == InstanceTypes.PostFinanceDirectLink)
            {
                Settings = new PostFinancePELVIVOPaymentSettings();
            }
            if (Context.InstanceType == InstanceTypes.OgoneRedirect)
            {
                Settings = new OgoneRedirectPELVIVOPaymentSettings();
            }
            if (Context.InstanceType == InstanceTypes.PostFinanceRedirect)
            {
                Settings = new PostFinanceRedirectPELVIVOPaymentSettings();
            }
            
        }

        /// <summary>
        /// Must run before the settings are read: the object created by the constructor holds no
        /// stored values.
        /// </summary>
        public void Resolve()
        {
            if (Context.InstanceType == InstanceTypes.OgoneDirectLink)
            {
                Settings = EngineContext.Current.Resolve<OgonePELVIVOPaymentSettings>();
            }
            if (Context.InstanceType == InstanceTypes.PostFinanceDirectLink)
            {
                Settings = EngineContext.Current.Resolve<PostFinancePELVIVOPaymentSettings>();
            }
            if (Context.InstanceType == InstanceTypes.OgoneRedirect)
            {
                Settings = EngineContext.Current.Resolve<OgoneRedirectPELVIVOPaymentSettings>();
            }
            if (Context.InstanceType == InstanceTypes.PostFinanceRedirect)
            {
                Settings = EngineContext.Current.Resolve<PostFinanceRedirectPELVIVOPaymentSettings>();
            }

        }

        /// <summary>
        /// Casts Settings to the class of the current InstanceType, so it must not have been
        /// replaced with a different settings type.
        /// </summary>
        public void Save()
        {
            if (Context.InstanceType == InstanceTypes.OgoneDirectLink)
            {
                settingsService.SaveSetting((OgonePELVIVOPaymentSettings)Settings);
            }
            if (Context.InstanceType == InstanceTypes.PostFinanceDirectLink)
            {
                settingsService.SaveSetting((PostFinancePELVIVOPaymentSettings)Settings);
            }
            if (Context.InstanceType == InstanceTypes.OgoneRedirect)
            {
                settingsService.SaveSetting((OgoneRedirectPELVIVOPaymentSettings)Settings);
            }
            if (Context.InstanceType == InstanceTypes.PostFinanceRedirect)
            {
                settingsService.SaveSetting((PostFinanceRedirectPELVIVOPaymentSettings)Settings);
            }
                        
        }

        /// <summary>
        /// Removes the stored settings of the current instance type only; the other instances'
        /// settings are left as they are.
        /// </summary>
        public void DeleteSettings()
        {
            if (Context.InstanceType == InstanceTypes.OgoneDirectLink)
            {
                settingsService.DeleteSetting<OgonePELVIVOPaymentSettings>();
            }
            if (Context.InstanceType == InstanceTypes.PostFinanceDirectLink)
            {
                settingsService.DeleteSetting<PostFinancePELVIVOPaymentSettings>();
            }
            if (Context.InstanceType == InstanceTypes.OgoneRedirect)
            {
                settingsService.DeleteSetting<OgoneRedirectPELVIVOPaymentSettings>();
            }
            if (Context.InstanceType == InstanceTypes.PostFinanceRedirect)
            {
                settingsService.DeleteSetting<PostFinanceRedirectPELVIVOPaymentSettings>();
            }
        
        }
    }
}
