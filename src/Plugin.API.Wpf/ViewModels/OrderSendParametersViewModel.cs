/*
 * Page of the SailPlay dialog that edits the order handling rule. The constructor copies the rule
 * from the cached configuration into bindable properties. SaveCommand runs Save on a background
 * task, which asks for an administrator pin, writes the edits into a freshly loaded configuration
 * and closes the window through the hosting AppRouterScreen.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Plugin.App.Models.Configs;
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf.Extensions;
using Plugin.Sdk.Wpf.Interfaces;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Resto.Front.Api.UI;
using ILogger = Serilog.ILogger;

namespace Plugin.App.Wpf.ViewModels
{
    /// <summary>
    /// Настройки отправки заказов
    /// </summary>
    public class OrderSendParametersViewModel : ReactiveObject, IRoutableViewModel
    {
        private readonly IDialogService _dialogService;
        private readonly IViewManager _viewManager;
        private readonly RemoteConfigurationService<SailPlayPluginConfig> _configurationService;

        public OrderSendParametersViewModel(ILogger logger, IDialogService dialogService,
            RemoteConfigurationService<SailPlayPluginConfig> configurationService, IViewManager viewManager,
            IScreen screen)
        {
            _dialogService = dialogService;
            _configurationService = configurationService;
            _viewManager = viewManager;
            HostScreen = screen;
            var rule = configurationService.Get().OrderHandlingRule;
            SendingHallOrders = rule.SendingHallOrders;
            SendingDeliveryOrders = rule.SendingDeliveryOrders;
            SendingDeliveryWithoutSource = rule.SendingDeliveryWithoutSource;
            // A missing list shows as an empty string; the list site, app shows as "site,app".
            SourcesForSendig = string.Join(",", rule.SourcesForSendig ?? Enumerable.Empty<string>());
            // Save runs on a thread-pool task, and its result is observed on
            // RxApp.MainThreadScheduler, which DialogService points at this window's dispatcher
            // while the dialog is open.
            SaveCommand = ReactiveCommand.CreateFromObservable(() =>
                Observable.StartAsync(() => Task.Factory.StartNew(Save), RxApp.MainThreadScheduler));
            // Errors from Save are written to the log, so they do not reach ReactiveUI's default
            // exception handler. The logger may be null.
            SaveCommand.ThrownExceptions.Subscribe(ex => logger?.Information(ex, ex.Message));
            CloseCommand = ReactiveCommand.Create(Close);
        }

        /// <summary>
        /// Отправлять заказы зала
        /// </summary>
        [Reactive]
        public bool SendingHallOrders { get; set; }
        /// <summary>
        /// Отправлять заказы доставки
        /// </summary>
        [Reactive]
        public bool SendingDeliveryOrders { get; set; }
        /// <summary>
        /// Отправлять доставки без источника
        /// </summary>
        [Reactive]
        public bool SendingDeliveryWithoutSource { get; set; }
        /// <summary>
        /// Источники заказов через запятую
        /// </summary>
        [Reactive]
        public string SourcesForSendig { get; set; }
        public ReactiveCommand<Unit, Unit> SaveCommand { get; }
        public ReactiveCommand<Unit, Unit> CloseCommand { get; }
        public string UrlPathSegment { get; }
        public IScreen HostScreen { get; }

        private void Save()
        {
            // A cancelled keypad or a non-admin pin shows a notification and returns, so nothing
            // is saved and the window stays open.
            if (!_viewManager.CheckAdminPermission())
            {
                _dialogService.ShowNotification("Ошибка",
                    "Для сохранения данных необходимо использовать пин код пользователя с правами администратора.",
                    "Назад");
                return;
            }

            // Reloads the file instead of using the cached copy, so only the four rule fields
            // change. The loaded object also becomes the cached current config.
            var config = _configurationService.Load();
            var rule = config.OrderHandlingRule;
            rule.SendingHallOrders = SendingHallOrders;
            rule.SendingDeliveryOrders = SendingDeliveryOrders;
            rule.SendingDeliveryWithoutSource = SendingDeliveryWithoutSource;
            // Empty parts are dropped and nothing is trimmed: "site,,app" gives site and app, and
            // "a, b" gives "a" and " b".
            rule.SourcesForSendig = SourcesForSendig?.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            _configurationService.Save(config);
            Close();
        }

        private void Close()
        {
            // Without an AppRouterScreen host nothing closes. The window is closed through its own
            // dispatcher because Save runs on another thread.
            var view = (HostScreen as Sdk.Wpf.ViewModels.AppRouterScreen)?.View;
            view?.Dispatcher.Invoke(view.Close);
        }
    }
}
