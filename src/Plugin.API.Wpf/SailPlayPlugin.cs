/*
 * Entry point loaded by the iiko Front host. Creating the plugin builds an Autofac container over
 * the plugin's own folder and adds a SailPlay button to the plugins menu. A click resolves the
 * dialog service and opens the configurator with the host's view manager. The static constructor
 * registers the views that AppRouterScreen looks up, and Dispose removes the button before
 * releasing the container.
 */
using System;
using System.IO;
using Autofac;
using Clients.SailPlay;
using Clients.SailPlay.Interfaces;
using Plugin.App.Models.Configs;
using Plugin.App.Wpf.ViewModels;
using Plugin.App.Wpf.Views;
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf;
using Plugin.Sdk.Wpf.Interfaces;
using ReactiveUI;
using Resto.Front.Api;
using Serilog;
using Splat;
using ILogger = Serilog.ILogger;

namespace Plugin.App
{
    /// <summary>
    /// Плагин SailPlay: кнопка в меню плагинов iiko открывает окно настроек
    /// </summary>
    public class SailPlayPlugin : IFrontPlugin
    {
        /// <summary>
        /// Field initializer, so the container exists before the constructor adds the button that
        /// uses it.
        /// </summary>
        private readonly IContainer _container =
            BuildContainer(Path.GetDirectoryName(typeof(SailPlayPlugin).Assembly.Location));
        private readonly IDisposable _button;

        static SailPlayPlugin()
        {
            Locator.CurrentMutable.Register(() => new SailPlayConfiguratorView(),
                typeof(IViewFor<SailPlayConfiguratorViewModel>));
            Locator.CurrentMutable.Register(() => new OrderSendParametersView(),
                typeof(IViewFor<OrderSendParametersViewModel>));
        }

        public SailPlayPlugin()
        {
            // The view manager is passed by name and binds to a constructor parameter called
            // viewManager.
            _button = PluginContext.Operations.AddButtonToPluginsMenu("SailPlay", viewManager =>
                _container.Resolve<IDialogService>().ShowDialog<SailPlayConfiguratorViewModel>(
                    new NamedParameter("viewManager", viewManager)));
        }

        /// <summary>
        /// Контейнер плагина; конфигурация и журнал в папке folder
        /// </summary>
        public static IContainer BuildContainer(string folder)
        {
            var builder = new ContainerBuilder();
            var configuration = new RemoteConfigurationService<SailPlayPluginConfig>(Path.Combine(folder, "SailPlay.json"));
            // One shared instance, so every view model and each client factory call see the same
            // cached configuration.
            builder.RegisterInstance(configuration);
            builder.RegisterInstance<ILogger>(new LoggerConfiguration()
                .WriteTo.File(Path.Combine(folder, "SailPlay.log")).CreateLogger());
            // Runs at every resolve and reads the current account, so a client resolved after a
            // save uses the new server and keys.
            builder.Register(context =>
            {
                var account = configuration.Get().FirstSailPlayAccount;
                return new PurchaseClient(account.Server, account.StoreDepartmentId, account.StoreDepartmentKey,
                    account.PinCode);
            }).As<IPurchaseClient>();
            builder.RegisterType<DialogService>().As<IDialogService>();
            builder.RegisterType<SailPlayConfiguratorViewModel>();
            builder.RegisterType<OrderSendParametersViewModel>();
            return builder.Build();
        }

        public void Dispose()
        {
            _button.Dispose();
            _container.Dispose();
        }
    }
}
