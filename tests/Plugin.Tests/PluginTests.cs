using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac.Core;
using Clients.SailPlay;
using Plugin.App.Models.Configs;
using Plugin.App.Wpf.Validators;
using Plugin.App.Wpf.ViewModels;
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf.Extensions;
using Plugin.Sdk.Wpf.Interfaces;
using ReactiveUI;
using Resto.Front.Api;
using SailPlay.Stub;
using Serilog;
using Xunit;

namespace Plugin.Tests
{
    public class PluginTests : IScreen, IDialogService
    {
        private readonly RemoteConfigurationService<SailPlayPluginConfig> _service =
            new RemoteConfigurationService<SailPlayPluginConfig>(Path.GetTempPath() + Guid.NewGuid() + ".json");
        private Action _dialog;

        public RoutingState Router { get; } = new RoutingState();

        void IDialogService.ShowDialog<TViewModel>(params Parameter[] parameters) => _dialog();

        void IDialogService.ShowNotification(string title, string message, string buttonText)
        {
        }

        private SailPlayConfiguratorViewModel Create(PurchaseClient client = null)
        {
            _service.Save(new SailPlayPluginConfig { SelfCheckinQrTemplate = "loaded" });
            var viewModel = new SailPlayConfiguratorViewModel(Log.Logger, this, client, _service, new FrontHost(), this);
            Assert.True(SpinWait.SpinUntil(() => viewModel.SelfCheckinQrTemplate == "loaded", 5000));
            return viewModel;
        }

        [Fact]
        public async Task Load_ShowsSavedConfiguration()
        {
            var viewModel = Create();
            var config = new SailPlayPluginConfig { TagList = new List<string> { "a", "b" }, DarkMode = true };
            config.FirstSailPlayAccount.Server = "http://sailplay";
            _service.Save(config);
            var changed = new List<string>();
            viewModel.PropertyChanged += (sender, args) => changed.Add(args.PropertyName);

            await viewModel.LoadCommand.Execute();

            Assert.Equal("http://sailplay", viewModel.Server);
            Assert.Equal("a,b", viewModel.TagsList);
            Assert.True(viewModel.DarkMode);
            Assert.Equal(new[] { "Server", "TagsList", "DarkMode", "SelfCheckinQrTemplate" }, changed);
        }

        [Theory]
        [InlineData("1234", 24)]
        [InlineData("0000", 2)]
        public async Task Sync_CreatesEachMissingAttributeOnce(string pinCode, int count)
        {
            using (var server = new SailPlayServer("1", "key", "1234", "source", "timeout"))
            {
                await Create(new PurchaseClient(server.Url, "1", "key", pinCode)).SyncPurchaseAttributesCommand.Execute();

                Assert.Equal(count, server.Attributes.Count);
                Assert.Equal(count, server.Attributes.Distinct().Count());
            }
        }

        [Fact]
        public async Task OrderHandlingSettings_TakesRuleSavedByDialog()
        {
            var viewModel = Create();
            var loaded = _service.Get();
            _dialog = () =>
            {
                var config = _service.Load();
                config.OrderHandlingRule.SourcesForSendig = new List<string> { "site" };
                _service.Save(config);
            };

            await viewModel.OpenOrderHandlingSettingsCommand.Execute();

            Assert.Equal(new[] { "site" }, loaded.OrderHandlingRule.SourcesForSendig);
        }

        [Theory]
        [InlineData("", true)]
        [InlineData("6", true)]
        [InlineData("5-7", true)]
        [InlineData("six", false)]
        [InlineData("5-7-9", false)]
        public void RangeCountCharValidator_AcceptsDigitsOrRange(string value, bool valid) =>
            Assert.Equal(valid, new RangeCountCharValidator("^[\\d]*$|^[\\d]*-[\\d]*$").Validate(value).IsValid);

        [Fact]
        public void ConfigurationService_StoresConfiguration()
        {
            Assert.NotNull(_service.Get().OrderHandlingRule);
            var config = new SailPlayPluginConfig { RangeCountCharCardNumber = "5-7" };
            _service.Save(config);

            Assert.Same(config, _service.Get());
            Assert.Equal("5-7", _service.Load().RangeCountCharCardNumber);
            Assert.NotSame(config, _service.Get());
        }

        [Theory]
        [InlineData("1111", true)]
        [InlineData("2222", false)]
        [InlineData(null, false)]
        public void CheckAdminPermission_TrueOnlyForAdminPin(string pin, bool allowed)
        {
            var host = new FrontHost { KeypadAnswer = pin };
            host.AdminPins.Add("1111");
            PluginContext.Operations = host;

            Assert.Equal(allowed, host.CheckAdminPermission());
        }
    }
}
