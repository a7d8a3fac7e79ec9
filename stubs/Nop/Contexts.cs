// Stand-in for the shop platform's request contexts (Nop.Core), which no package registry serves:
// the current customer, currency, language and store come from the seeded ShopData and the session.
using System;
using System.Linq;
using System.Web;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Stores;

namespace Nop.Core
{
    /// <summary>
    /// The session's "CustomerId" names the signed-in customer, else the first shopper who is no
    /// admin; an admin whose session names an "ImpersonatedCustomerId" acts as that customer.
    /// </summary>
    public class WorkContext : IWorkContext
    {
        private readonly HttpContextBase httpContext;

        public WorkContext(HttpContextBase httpContext)
        {
            this.httpContext = httpContext;
        }

        private Customer SessionCustomer(string key)
        {
            var id = httpContext.Session?[key] as int?;
            return ShopData.Customers.FirstOrDefault(c => c.Id == id);
        }

        private Customer SignedIn
        {
            get { return SessionCustomer("CustomerId") ?? ShopData.Customers.FirstOrDefault(c => !c.IsAdmin); }
        }

        public Customer CurrentCustomer
        {
            get { return (OriginalCustomerIfImpersonated != null ? SessionCustomer("ImpersonatedCustomerId") : null) ?? SignedIn; }
        }

        public Customer OriginalCustomerIfImpersonated
        {
            get
            {
                var customer = SignedIn;
                return customer != null && customer.IsAdmin && SessionCustomer("ImpersonatedCustomerId") != null ? customer : null;
            }
        }

        public Currency WorkingCurrency { get { return ShopData.Currency; } }

        public Language WorkingLanguage { get { return ShopData.Language; } }
    }

    public class StoreContext : IStoreContext
    {
        public Store CurrentStore { get { return ShopData.Store; } }
    }

    /// <summary>
    /// Store location and page URL from the current request; the store has no separate SSL address.
    /// </summary>
    public class WebHelper : IWebHelper
    {
        private readonly HttpContextBase httpContext;

        public WebHelper(HttpContextBase httpContext)
        {
            this.httpContext = httpContext;
        }

        public string GetStoreLocation(bool useSsl)
        {
            return httpContext.Request.Url.GetLeftPart(UriPartial.Authority) + httpContext.Request.ApplicationPath.TrimEnd('/') + "/";
        }

        public string GetThisPageUrl(bool includeQueryString)
        {
            return includeQueryString ? httpContext.Request.Url.AbsoluteUri : httpContext.Request.Url.GetLeftPart(UriPartial.Path);
        }

        public bool IsRequestBeingRedirected
        {
            get { return httpContext.Response.IsRequestBeingRedirected; }
        }

        public bool IsPostBeingDone
        {
            get { return httpContext.Items["nop.IsPOSTBeingDone"] as bool? ?? false; }
        }
    }
}
