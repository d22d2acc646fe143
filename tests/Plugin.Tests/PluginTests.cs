/*
 * Exercises the plugin with its real container, built in a new temporary folder for each test
 * instance, so configuration files never mix. The class is its own IDialogService. Create saves a
 * known config and resolves the configurator with this class as its dialog service, so dialogs run
 * the _dialog delegate and notifications do nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Autofac.Core;
using Plugin.App;
using Plugin.App.Models.Configs;
using Plugin.App.Wpf.Validators;
using Plugin.App.Wpf.ViewModels;
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf.Extensions;
using Plugin.Sdk.Wpf.Interfaces;
using ReactiveUI;
using Resto.Front.Api;
using SailPlay.Stub;
using Xunit;

namespace Plugin.Tests
{
    public class PluginTests : IDialogService
    {
        private readonly IContainer _container =
            SailPlayPlugin.BuildContainer(Directory.CreateDirectory(Path.GetTempPath() + Guid.NewGuid()).FullName);
        private Action _dialog;

        private RemoteConfigurationService<SailPlayPluginConfig> Service =>
            _container.Resolve<RemoteConfigurationService<SailPlayPluginConfig>>();

        void IDialogService.ShowDialog<TViewModel>(params Parameter[] parameters) => _dialog();

        void IDialogService.ShowNotification(string title, string message, string buttonText)
        {
        }

        private SailPlayConfiguratorViewModel Create(string server = null, string pinCode = null)
        {
            Service.Save(new SailPlayPluginConfig
            {
                SelfCheckinQrTemplate = "loaded",
                FirstSailPlayAccount = { Server = server, StoreDepartmentId = "1", StoreDepartmentKey = "key", PinCode = pinCode }
            });
            var viewModel = _container.Resolve<SailPlayConfiguratorViewModel>(new NamedParameter("viewManager", null),
                new TypedParameter(typeof(IScreen), null), new TypedParameter(typeof(IDialogService), this));
            // Waits up to five seconds for the view model to show the saved template, and fails
            // otherwise.
            Assert.True(SpinWait.SpinUntil(() => viewModel.SelfCheckinQrTemplate == "loaded", 5000));
            return viewModel;
        }

        [Fact]
        public void Plugin_AddsMenuButtonUntilDisposed()
        {
            // Operations is static and must be set before the plugin is built, since its
            // constructor adds the menu button.
            PluginContext.Operations = new FrontHost();
            var plugin = new SailPlayPlugin();
            Assert.Contains("SailPlay", PluginContext.Operations.PluginsMenu.Keys);
            plugin.Dispose();
            Assert.Empty(PluginContext.Operations.PluginsMenu);
        }

        [Fact]
        public async Task Load_ShowsSavedConfiguration()
        {
            var unhandled = 0;
            var handler = RxApp.DefaultExceptionHandler;
            // Counts exceptions that reach ReactiveUI's default handler. None are expected, even
            // after loading a config whose account is null.
            RxApp.DefaultExceptionHandler = Observer.Create<Exception>(ex => unhandled++);
            var viewModel = Create();
            Service.Save(new SailPlayPluginConfig { TagList = new List<string> { "a", "b" }, DarkMode = true });
            var changed = new List<string>();
            viewModel.PropertyChanged += (sender, args) => changed.Add(args.PropertyName);

            await viewModel.LoadCommand.Execute();

            Assert.Equal("a,b", viewModel.TagsList);
            // Between the Create config (id "1", key "key", template "loaded") and this one,
            // exactly these five values differ, so only they are expected to notify, in this
            // order.
            Assert.Equal(new[] { "StoreDepartmentId", "StoreDepartmentKey", "TagsList", "DarkMode", "SelfCheckinQrTemplate" }, changed);

            Service.Save(new SailPlayPluginConfig { FirstSailPlayAccount = null });
            // Materialize turns a failed load into a notification, so the await does not throw.
            await viewModel.LoadCommand.Execute().Materialize();
            RxApp.DefaultExceptionHandler = handler;
            Assert.Equal(0, unhandled);
        }

        /// <summary>
        /// The stub starts with two attributes. With the right pin 1234 the sync is expected to end
        /// with 24, so 22 are added. With 0000 login fails, later calls get Invalid token and the
        /// count stays 2.
        /// </summary>
        [Theory]
        [InlineData("1234", 24)]
        [InlineData("0000", 2)]
        public async Task Sync_CreatesEachMissingAttributeOnce(string pinCode, int count)
        {
            using (var server = new SailPlayServer("1", "key", "1234", "source", "timeout"))
            {
                await Create(server.Url, pinCode).SyncPurchaseAttributesCommand.Execute();

                Assert.Equal(count, server.Attributes.Count);
            }
        }

        [Fact]
        public async Task OrderHandlingSettings_TakesRuleSavedByDialog()
        {
            var viewModel = Create();
            var loaded = Service.Get();
            // Acts like OrderSendParametersViewModel.Save: it reloads the file, changes the
            // sources and saves.
            _dialog = () =>
            {
                var config = Service.Load();
                config.OrderHandlingRule.SourcesForSendig = new List<string> { "site" };
                Service.Save(config);
            };

            await viewModel.OpenOrderHandlingSettingsCommand.Execute();

            // The object read before the dialog opened is expected to show the saved rule, even
            // though the dialog saved a freshly loaded object.
            Assert.Equal(new[] { "site" }, loaded.OrderHandlingRule.SourcesForSendig);
        }

        [Theory]
        [InlineData("", true)]
        [InlineData("5-7", true)]
        [InlineData("six", false)]
        [InlineData("5-7-9", false)]
        public void RangeCountCharValidator_AcceptsDigitsOrRange(string value, bool valid) =>
            Assert.Equal(valid, new RangeCountCharValidator("^[\\d]*$|^[\\d]*-[\\d]*$").Validate(value).IsValid);

        [Fact]
        public void ConfigurationService_CreatesNewWithoutFile()
        {
            Assert.NotNull(Service.Get().OrderHandlingRule);
        }

        [Theory]
        [InlineData("1111", true)]
        [InlineData("2222", false)]
        [InlineData(null, false)]
        public void CheckAdminPermission_TrueOnlyForAdminPin(string pin, bool allowed)
        {
            // A null keypad answer, as on cancel, must give false.
            PluginContext.Operations = new FrontHost { KeypadAnswer = pin, AdminPins = { "1111" } };

            Assert.Equal(allowed, PluginContext.Operations.CheckAdminPermission());
        }
    }
}
