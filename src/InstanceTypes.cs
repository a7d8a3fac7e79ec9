/*
 * Names four gateway and integration combinations; Unknown is zero, so it is the enum's default
 * value.
 */
namespace Nop.Plugin.Payments.OgonePELVIVO
{
    public enum InstanceTypes
    {
        Unknown = 0,
        OgoneDirectLink = 1,
        PostFinanceDirectLink = 2,
        OgoneRedirect = 3,
        PostFinanceRedirect = 4
    }
}
