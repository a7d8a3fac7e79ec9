/*
 * Derives a plugin variant and a fixed instance name from a system name by substring tests. Either
 * a plugin's descriptor or a raw name can be used, and IsRedirect groups the two redirect
 * variants.
 */
using Nop.Core.Plugins;

namespace Nop.Plugin.Payments.OgonePELVIVO
{
    public class OgonePELVIVOContext
    {
        public InstanceTypes InstanceType { get; set; }
        public string InstanceName { get; set; }

        /// <summary>
        /// plugin.PluginDescriptor must be non-null.
        /// </summary>
        public OgonePELVIVOContext(BasePlugin plugin)
        {
            string name = plugin.PluginDescriptor.SystemName;
            SetContext(name);
        }

        public OgonePELVIVOContext(string name)
        {
            SetContext(name);
        }

        private void SetContext(string name)
        {
            // If no test matches, the type stays Unknown and InstanceName is left unset.
            InstanceType = InstanceTypes.Unknown;
            // A name matching several tests keeps the last one. The four registered names match
            // only one each; for example "Payments.OgoneRedirectPELVIVO" does not contain
            // "OgonePELVIVO".
            if (name.Contains("OgonePELVIVO")) { InstanceName = "OgonePELVIVO"; InstanceType = InstanceTypes.OgoneDirectLink; }
            if (name.Contains("PostFinancePELVIVO")) { InstanceName = "PostFinancePELVIVO"; InstanceType = InstanceTypes.PostFinanceDirectLink; }
            if (name.Contains("OgoneRedirectPELVIVO")) { InstanceName = "OgoneRedirectPELVIVO"; InstanceType = InstanceTypes.OgoneRedirect; }
            if (name.Contains("PostFinanceRedirectPELVIVO")) { InstanceName = "PostFinanceRedirectPELVIVO"; InstanceType = InstanceTypes.PostFinanceRedirect; }
        }

        public bool IsRedirect
        {
            get
            {
                if (InstanceType == InstanceTypes.OgoneRedirect || InstanceType == InstanceTypes.PostFinanceRedirect) return true;
                return false;
            }
        }
    }
}
