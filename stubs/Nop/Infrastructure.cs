// Stand-in for the shop platform's plugin loading and engine (Nop.Core), which no package registry
// serves. Written from the plugin's calls: descriptors are read from the plugins' Description*.txt
// files, the installed list is a plain file under App_Data, and the engine is a real Autofac container.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Hosting;
using Autofac;
using Autofac.Builder;
using Autofac.Features.ResolveAnything;
using Nop.Core.Configuration;
using Nop.Core.Infrastructure;
using Nop.Core.Infrastructure.DependencyManagement;
using Nop.Core.Plugins;

namespace Nop.Core
{
    public static class CommonHelper
    {
        /// <summary>
        /// Maps a virtual path such as ~/App_Data/x to a file path: under the web root when hosted,
        /// else under the program's folder.
        /// </summary>
        public static string MapPath(string path)
        {
            if (HostingEnvironment.IsHosted)
                return HostingEnvironment.MapPath(path);
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path.TrimStart('~', '/'));
        }
    }
}

namespace Nop.Core.Plugins
{
    public enum LoadPluginsMode
    {
        All = 0,
        InstalledOnly = 10
    }

    public interface IPlugin
    {
        PluginDescriptor PluginDescriptor { get; set; }
        void Install();
        void Uninstall();
    }

    public abstract class BasePlugin : IPlugin
    {
        public virtual PluginDescriptor PluginDescriptor { get; set; }

        public virtual void Install()
        {
            PluginManager.MarkPluginAsInstalled(PluginDescriptor.SystemName, true);
        }

        public virtual void Uninstall()
        {
            PluginManager.MarkPluginAsInstalled(PluginDescriptor.SystemName, false);
        }
    }

    public class PluginDescriptor
    {
        public string SystemName { get; set; }
        public string FriendlyName { get; set; }
        public Type PluginType { get; set; }
        public bool Installed { get; set; }

        /// <summary>
        /// A new instance of the plugin, built by the container, with this descriptor set.
        /// </summary>
        public T Instance<T>() where T : class, IPlugin
        {
            var plugin = (T)EngineContext.Current.Resolve(PluginType);
            plugin.PluginDescriptor = this;
            return plugin;
        }
    }

    public static class PluginManager
    {
        private static List<PluginDescriptor> plugins;

        private static string InstalledFile { get { return CommonHelper.MapPath("~/App_Data/InstalledPlugins.txt"); } }

        /// <summary>
        /// The descriptors found at start under ~/Plugins, each "Key: value" lines with SystemName,
        /// FriendlyName and FileName (the plugin's assembly in bin).
        /// </summary>
        public static IList<PluginDescriptor> Plugins
        {
            get
            {
                if (plugins == null)
                {
                    var installed = File.Exists(InstalledFile) ? File.ReadAllLines(InstalledFile) : new string[0];
                    var folder = CommonHelper.MapPath("~/Plugins");
                    var files = Directory.Exists(folder) ? Directory.GetFiles(folder, "Description*.txt", SearchOption.AllDirectories) : new string[0];
                    plugins = files.OrderBy(f => f, StringComparer.Ordinal).Select(f =>
                    {
                        var values = File.ReadAllLines(f).Where(l => l.Contains(":"))
                            .ToDictionary(l => l.Substring(0, l.IndexOf(':')).Trim(), l => l.Substring(l.IndexOf(':') + 1).Trim());
                        // Plugin assemblies are loaded here by name from bin, and only on first
                        // use of Plugins. The platform instead copies plugin assemblies to a
                        // shadow folder during its start-up initialization.
                        var assembly = Assembly.Load(Path.GetFileNameWithoutExtension(values["FileName"]));
                        return new PluginDescriptor
                        {
                            SystemName = values["SystemName"],
                            FriendlyName = values["FriendlyName"],
                            PluginType = assembly.GetTypes().First(t => typeof(IPlugin).IsAssignableFrom(t) && !t.IsAbstract),
                            Installed = installed.Contains(values["SystemName"])
                        };
                    }).ToList();
                }
                return plugins;
            }
        }

        public static void MarkPluginAsInstalled(string systemName, bool installed)
        {
            Plugins.First(p => p.SystemName == systemName).Installed = installed;
            Directory.CreateDirectory(Path.GetDirectoryName(InstalledFile));
            File.WriteAllLines(InstalledFile, Plugins.Where(p => p.Installed).Select(p => p.SystemName));
        }
    }

    public interface IPluginFinder
    {
        PluginDescriptor GetPluginDescriptorBySystemName(string systemName, LoadPluginsMode loadMode = LoadPluginsMode.InstalledOnly);
        IEnumerable<PluginDescriptor> GetPluginDescriptors(LoadPluginsMode loadMode = LoadPluginsMode.InstalledOnly);
        IEnumerable<T> GetPlugins<T>(LoadPluginsMode loadMode = LoadPluginsMode.InstalledOnly) where T : class, IPlugin;
    }

    public class PluginFinder : IPluginFinder
    {
        public IEnumerable<PluginDescriptor> GetPluginDescriptors(LoadPluginsMode loadMode = LoadPluginsMode.InstalledOnly)
        {
            return PluginManager.Plugins.Where(p => loadMode == LoadPluginsMode.All || p.Installed);
        }

        public PluginDescriptor GetPluginDescriptorBySystemName(string systemName, LoadPluginsMode loadMode = LoadPluginsMode.InstalledOnly)
        {
            return GetPluginDescriptors(loadMode).FirstOrDefault(p => p.SystemName.Equals(systemName, StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerable<T> GetPlugins<T>(LoadPluginsMode loadMode = LoadPluginsMode.InstalledOnly) where T : class, IPlugin
        {
            return GetPluginDescriptors(loadMode).Where(p => typeof(T).IsAssignableFrom(p.PluginType)).Select(p => p.Instance<T>()).ToList();
        }
    }
}

namespace Nop.Core.Infrastructure
{
    public interface ITypeFinder
    {
        IEnumerable<Type> FindClassesOfType<T>(bool onlyConcreteClasses = true);
    }

    /// <summary>
    /// Finds classes in the shop's assemblies: this one and those in bin that reference it.
    /// </summary>
    public class WebAppTypeFinder : ITypeFinder
    {
        public IEnumerable<Type> FindClassesOfType<T>(bool onlyConcreteClasses = true)
        {
            var bin = HostingEnvironment.IsHosted ? HttpRuntime.BinDirectory : AppDomain.CurrentDomain.BaseDirectory;
            var own = typeof(ITypeFinder).Assembly;
            // Only this assembly and those that reference it are scanned. The platform's type
            // finder instead chooses assemblies by matching their names against skip and restrict
            // patterns.
            var assemblies = Directory.GetFiles(bin, "*.dll").Select(f => Assembly.Load(AssemblyName.GetAssemblyName(f)))
                .Where(a => a == own || a.GetReferencedAssemblies().Any(n => n.Name == own.GetName().Name));
            return assemblies.SelectMany(a => a.GetTypes())
                .Where(t => typeof(T).IsAssignableFrom(t) && t.IsClass && (!onlyConcreteClasses || !t.IsAbstract)).ToList();
        }
    }

    public class EngineContext
    {
        private static EngineContext current;
        private const string ScopeKey = "Nop.Core.Infrastructure.Scope";

        public IContainer Container { get; private set; }

        public static EngineContext Current
        {
            get { return current ?? (current = Initialize()); }
        }

        /// <summary>
        /// Builds the container: the shop's services, a settings class for each ISettings type
        /// (loaded from the setting service), then every IDependencyRegistrar in Order.
        /// </summary>
        public static EngineContext Initialize()
        {
            var engine = new EngineContext();
            var builder = new ContainerBuilder();
            var typeFinder = new WebAppTypeFinder();
            builder.RegisterInstance(new NopConfig());
            builder.RegisterInstance(typeFinder).As<ITypeFinder>();
            builder.Register(c => new HttpContextWrapper(HttpContext.Current)).As<HttpContextBase>().InstancePerLifetimeScope();
            builder.RegisterTypes(typeof(WebHelper), typeof(WorkContext), typeof(StoreContext), typeof(PluginFinder),
                    typeof(Services.Configuration.SettingService), typeof(Services.Localization.LocalizationService),
                    typeof(Services.Localization.LanguageService), typeof(Services.Directory.CurrencyService),
                    typeof(Services.Logging.Logger), typeof(Services.Common.GenericAttributeService),
                    typeof(Services.Orders.OrderService), typeof(Services.Orders.OrderProcessingService),
                    typeof(Services.Orders.OrderTotalCalculationService), typeof(Services.Orders.CheckoutAttributeParser),
                    typeof(Services.Payments.PaymentService), typeof(Services.Tax.TaxService),
                    typeof(Services.Catalog.PriceCalculationService))
                .AsImplementedInterfaces().InstancePerLifetimeScope();
            foreach (var settingsType in typeFinder.FindClassesOfType<ISettings>())
                builder.RegisterComponent(RegistrationBuilder.ForDelegate(settingsType,
                        (c, p) => c.Resolve<Services.Configuration.ISettingService>().LoadSetting(settingsType))
                    .InstancePerLifetimeScope().CreateRegistration());
            builder.RegisterSource(new AnyConcreteTypeNotAlreadyRegisteredSource());
            foreach (var registrar in typeFinder.FindClassesOfType<IDependencyRegistrar>()
                         .Select(t => (IDependencyRegistrar)Activator.CreateInstance(t)).OrderBy(r => r.Order))
                registrar.Register(builder, typeFinder, new NopConfig());
            engine.Container = builder.Build();
            return current = engine;
        }

        public T Resolve<T>()
        {
            return Scope().Resolve<T>();
        }

        public object Resolve(Type type)
        {
            return Scope().Resolve(type);
        }

        /// <summary>
        /// One lifetime scope a request, ended by EndRequest; the container itself outside a request.
        /// </summary>
        private ILifetimeScope Scope()
        {
            var context = HttpContext.Current;
            if (context == null)
                return Container;
            var scope = context.Items[ScopeKey] as ILifetimeScope;
            if (scope == null)
                context.Items[ScopeKey] = scope = Container.BeginLifetimeScope();
            return scope;
        }

        public static void EndRequest()
        {
            var context = HttpContext.Current;
            (context?.Items[ScopeKey] as ILifetimeScope)?.Dispose();
        }
    }
}

namespace Nop.Core.Infrastructure.DependencyManagement
{
    public interface IDependencyRegistrar
    {
        void Register(ContainerBuilder builder, Nop.Core.Infrastructure.ITypeFinder typeFinder, NopConfig config);
        int Order { get; }
    }
}
