// Stand-in for the shop platform's web framework (Nop.Web.Framework), which no package registry
// serves. Only the members that the plugin and the example shop use, written from those callers.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Web.Mvc;
using System.Web.Routing;
using Nop.Core.Infrastructure;
using Nop.Services.Localization;
using Nop.Services.Payments;

namespace Nop.Web.Framework
{
    /// <summary>
    /// A display name read from the locale texts.
    /// </summary>
    public class NopResourceDisplayNameAttribute : DisplayNameAttribute
    {
        public NopResourceDisplayNameAttribute(string resourceKey)
        {
            ResourceKey = resourceKey;
        }

        public string ResourceKey { get; private set; }

        public override string DisplayName
        {
            get { return EngineContext.Current.Resolve<ILocalizationService>().GetResource(ResourceKey); }
        }
    }

    /// <summary>
    /// The fields of a form to post to Url.
    /// </summary>
    public class RemotePost
    {
        public string FormName { get; set; }
        public string Url { get; set; }
        public string Method { get; set; }
        public NameValueCollection Params { get; } = new NameValueCollection();

        public void Add(string name, string value)
        {
            Params.Add(name, value);
        }
    }
}

namespace Nop.Web.Framework.Mvc
{
    public class BaseNopModel
    {
    }

    /// <summary>
    /// Creates controllers from the engine's container.
    /// </summary>
    public class NopControllerFactory : DefaultControllerFactory
    {
        protected override IController GetControllerInstance(RequestContext requestContext, Type controllerType)
        {
            return controllerType == null ? base.GetControllerInstance(requestContext, null) : (IController)EngineContext.Current.Resolve(controllerType);
        }
    }
}

namespace Nop.Web.Framework.Mvc.Routes
{
    public interface IRouteProvider
    {
        void RegisterRoutes(RouteCollection routes);
        int Priority { get; }
    }

    public static class RoutePublisher
    {
        /// <summary>
        /// Registers the routes of every IRouteProvider, the highest Priority first.
        /// </summary>
        public static void RegisterRoutes(RouteCollection routes)
        {
            foreach (var provider in EngineContext.Current.Resolve<ITypeFinder>().FindClassesOfType<IRouteProvider>()
                         .Select(t => (IRouteProvider)Activator.CreateInstance(t)).OrderByDescending(p => p.Priority))
                provider.RegisterRoutes(routes);
        }
    }
}

namespace Nop.Web.Framework.Controllers
{
    /// <summary>
    /// Stand-in for the host's admin sign-in check (a sign-in service is not rebuilt): the example
    /// shop's one visitor is its admin, so every request passes.
    /// </summary>
    public class AdminAuthorizeAttribute : FilterAttribute, IAuthorizationFilter
    {
        public void OnAuthorization(AuthorizationContext filterContext)
        {
        }
    }

    public abstract class BasePaymentController : Controller
    {
        public abstract IList<string> ValidatePaymentForm(FormCollection form);
        public abstract ProcessPaymentRequest GetPaymentInfo(FormCollection form);
    }
}
