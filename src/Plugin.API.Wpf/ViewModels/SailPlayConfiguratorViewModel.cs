/*
 * Backs the plugin's settings window, built from reactive commands. On construction it runs the
 * load command, which reads the remote configuration into one shared _config object and copies its
 * values into the bindable properties. The save command validates the card-number range and checks
 * admin permission. It then copies the properties back into that same _config object, saves it
 * through the configuration service, notifies the user and closes the window on the view's
 * dispatcher. The order-settings command patches the order-handling rules in _config after its
 * dialog returns, so a later save keeps them. The sync command creates purchase attributes that
 * the SailPlay service lacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Clients.SailPlay.Interfaces;
using Plugin.App.Models.Configs;
using Plugin.App.Wpf.Validators;
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf.Extensions;
using Plugin.Sdk.Wpf.Interfaces;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Resto.Front.Api.UI;
using Serilog;
using Splat;
using ILogger = Serilog.ILogger;

namespace Plugin.App.Wpf.ViewModels
{
    /// <summary>
    /// Класс для конфигурирования плагина
    /// </summary>
    public class SailPlayConfiguratorViewModel : ReactiveObject, IRoutableViewModel, IEnableLogger
    {
        private readonly IDialogService _dialogService;
        private readonly ILogger _logger;
        private readonly IPurchaseClient _purchaseClient;
        private readonly IViewManager _viewManager;
        private readonly RemoteConfigurationService<SailPlayPluginConfig> _configurationService;
        /// <summary>
        /// The single config instance that LoadCommandHandle assigns and that
        /// OpenOrderHandlingSettings and SaveConfig modify in place. Settings without a property
        /// here, such as the order-handling rules, keep their loaded or patched values when it is
        /// saved.
        /// </summary>
        private SailPlayPluginConfig _config;
        /// <summary>
        /// Collects the five commands and the four ThrownExceptions subscriptions so they can be
        /// disposed together.
        /// </summary>
        private readonly CompositeDisposable _compositeDisposable = new CompositeDisposable();
        /// <summary>
        /// Its token goes to the initial load run and to the load, close and order-settings tasks;
        /// a task cancelled before it starts does not run its body.
        /// </summary>
        private readonly CancellationTokenSource _tokenSource = new CancellationTokenSource();
        /// <summary>
        /// Resolved through HostScreen on every access; it is null when HostScreen is not an
        /// AppRouterScreen, because of the null-conditional access.
        /// </summary>
        private System.Windows.Threading.Dispatcher Dispatcher =>
            (HostScreen as Sdk.Wpf.ViewModels.AppRouterScreen)?.View.Dispatcher;
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="configurationService"></param>
        /// <param name="logger"></param>
        /// <param name="dialogService"></param>
        /// <param name="purchaseClient"></param>
        /// <param name="viewManager"></param>
        /// <param name="screen"></param>
        public SailPlayConfiguratorViewModel(ILogger logger, IDialogService dialogService,
            IPurchaseClient purchaseClient, RemoteConfigurationService<SailPlayPluginConfig> configurationService,
            IViewManager viewManager, IScreen screen)
        {
            _configurationService = configurationService;
            _purchaseClient = purchaseClient;
            _dialogService = dialogService;
            HostScreen = screen;
            _viewManager = viewManager;
            _logger = logger;
            // Each command calls its handler anew on every execution, so each run starts a fresh
            // task or observable.
            LoadCommand = ReactiveCommand.CreateFromObservable(LoadCommandHandle).DisposeWith(_compositeDisposable);
            CloseCommand = ReactiveCommand.CreateFromObservable(CloseCommandHandle).DisposeWith(_compositeDisposable);
            SaveConfigCommand = ReactiveCommand.CreateFromObservable(SaveConfigObservable)
                .DisposeWith(_compositeDisposable);
            OpenOrderHandlingSettingsCommand =
                ReactiveCommand.CreateFromObservable(OpenOrderHandlingSettings).DisposeWith(_compositeDisposable);
            SyncPurchaseAttributesCommand = ReactiveCommand.CreateFromObservable(SyncPurchaseAttributes)
                .DisposeWith(_compositeDisposable);

            // In ReactiveUI, a command error is pushed to ThrownExceptions instead of ending the
            // command. Subscribing here keeps the save, order-settings, sync and load commands
            // usable after a failure, and writes each error to the log.
            SaveConfigCommand.ThrownExceptions.Subscribe(WriteExceptionToLog)
                .DisposeWith(_compositeDisposable);
            OpenOrderHandlingSettingsCommand.ThrownExceptions.Subscribe(WriteExceptionToLog)
                .DisposeWith(_compositeDisposable);
            SyncPurchaseAttributesCommand.ThrownExceptions.Subscribe(WriteExceptionToLog)
                .DisposeWith(_compositeDisposable);
            LoadCommand.ThrownExceptions.Subscribe(WriteExceptionToLog).DisposeWith(_compositeDisposable);

            // Subscribes to one execution of the load command at construction, tied to the shared
            // token, so the properties fill without the view having to invoke LoadCommand; the
            // returned task is not awaited.
            Observable.RunAsync(LoadCommand.Execute(), _tokenSource.Token);
        }

        /// <summary>
        /// Runs on the Rx default scheduler. It fetches the existing purchase attributes once, then
        /// creates each required alias that no existing alias matches.
        /// </summary>
        private IObservable<Unit> SyncPurchaseAttributes()
        {
            return Observable.Start(() =>
            {
                // The aliases that must exist on the SailPlay side.
                var attributes = new List<string>
                {
                    "payment_method",
                    "delivery_type",
                    "open_date_time",
                    "close_date_time",
                    "cashier_id",
                    "cashier_name",
                    "waiter_id",
                    "waiter_name",
                    "before_total_points",
                    "source",
                    "write_off",
                    "check_in_by_hand",
                    "not_discount",
                    "external_discount",
                    "external_discount_payment",
                    "plugin_version",
                    "order_status",
                    "restaurant_name",
                    "terminal_group_name",
                    "terminal_name",
                    "is_order_split",
                    "child_orders",
                    "timeout",
                    "expected_discount_missing",
                };

                var response = _purchaseClient.GetPurchaseAttribute();

                // A null or unsuccessful response ends the sync silently with nothing created,
                // since a null IsSuccessStatusCode is not equal to true.
                if (response?.IsSuccessStatusCode != true) return;
                foreach (var attribute in attributes)
                {
                    _logger?.Information($"Checking attribute {attribute}");
                    // The match is a case-insensitive substring test, so an existing alias that
                    // contains a required name counts as present. For example, an existing
                    // "external_discount_payment" satisfies "external_discount" even if no alias
                    // "external_discount" exists.
                    if (!response.Data.Attributes.Any(q => q.Alias.ToLower().Contains(attribute.ToLower())))
                    {
                        // One create call per missing alias; its outcome is only logged, and the
                        // loop continues with the next alias either way.
                        var resultCreate = _purchaseClient.CreatePurchaseAttribute(attribute);
                        if (resultCreate.IsSuccessStatusCode)
                        {
                            _logger?.Information("[Success] Create purchase attribute: {@0}", resultCreate.Data);
                        }
                        else
                        {
                            // Failures are logged at Information level with the exception and its
                            // message, not at Error.
                            _logger?.Information(resultCreate?.ErrorException,
                                "[Error] Create purchase attribute in error: {0}",
                                resultCreate?.ErrorException?.Message);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// The task runs on the thread pool, so the Close call is marshalled to the view's UI
        /// thread through Dispatcher.Invoke; the command's completion is delivered on
        /// RxApp.MainThreadScheduler.
        /// </summary>
        private IObservable<Unit> CloseCommandHandle()
        {
            return Observable.StartAsync(() => Task.Factory.StartNew(() =>
            {
                Dispatcher.Invoke(() => (HostScreen as Sdk.Wpf.ViewModels.AppRouterScreen)?.View.Close());
            }, _tokenSource.Token), RxApp.MainThreadScheduler);
        }

        private void WriteExceptionToLog(Exception ex)
        {
            // Every command error is logged at Information level, using the exception message as
            // the message text.
            _logger?.Information(ex, ex.Message);
        }

        #region Properties

        /// <summary>
        /// Сервер Sail Play
        /// </summary>
        [Reactive]
        public string Server { get; set; }

        /// <summary>
        /// Pin код Sail Play
        /// </summary>
        [Reactive]
        public string PinCode { get; set; }
        /// <summary>
        /// Код торгового аппарата
        /// </summary>
        [Reactive]
        public string StoreDepartmentId { get; set; }
        /// <summary>
        /// Ключ торгового аппарата
        /// </summary>
        [Reactive]
        public string StoreDepartmentKey { get; set; }
        /// <summary>
        /// Используется ли списание бонусов
        /// </summary>
        [Reactive]
        public bool IsBonusesUse { get; set; }
        /// <summary>
        /// Печатать ли дополнительную информацию на чеке
        /// </summary>
        [Reactive]
        public bool PrintAdditionalInformation { get; set; }
        /// <summary>
        /// Показывать ли программу лояльности автоматически
        /// </summary>
        [Reactive]
        public bool AutoShowLoyalty { get; set; }
        /// <summary>
        /// Разрешено ли регистрировать покупателей в программе лояльности
        /// </summary>
        [Reactive]
        public bool RegistrationEnabled { get; set; }
        /// <summary>
        /// Игнорировать экран выбора действия
        /// </summary>
        [Reactive]
        public bool SkipActionChoice { get; set; }
        /// <summary>
        /// Допустимый диапозон количества чисел для считываемой карты
        /// </summary>
        [Reactive]
        public string RangeCountCharCardNumber { get; set; }
        /// <summary>
        /// Теги
        /// </summary>
        [Reactive]
        public string TagsList { get; set; }

        /// <summary>
        /// Включить темный режим
        /// </summary>
        [Reactive]
        public bool DarkMode { get; set; }

        /// <summary>
        /// Разрешить ручной ввод номера карты
        /// </summary>
        [Reactive]
        public bool IsAcceptManualCheckIn { get; set; }

        /// <summary>
        /// Отправлять в товарах идентификатор из айко
        /// </summary>
        [Reactive]
        public bool SendNomenclatureById { get; set; }

        /// <summary>
        /// Скрыть кнопку лояльности
        /// </summary>
        [Reactive]
        public bool HideLoyaltyButton { get; set; }

        /// <summary>
        /// Включен SelfCheckIn
        /// </summary>
        [Reactive]
        public bool SelfCheckInEnabled { get; set; }

        /// <summary>
        /// Отключить плагин
        /// </summary>
        [Reactive]
        public bool PluginDisabled { get; set; }

        /// <summary>
        /// Шаблон QR-кода для SelfCheckIn
        /// </summary>
        [Reactive]
        public string SelfCheckinQrTemplate { get; set; }

        /// <summary>
        /// Команда открытия окна настроек отправки товаров
        /// </summary>
        public ReactiveCommand<Unit, Unit> OpenOrderHandlingSettingsCommand { get; }
        /// <summary>
        /// Команда обновления атрибутов
        /// </summary>
        public ReactiveCommand<Unit, Unit> SyncPurchaseAttributesCommand { get; }
        /// <summary>
        /// Команда для сохранения конфигурации
        /// </summary>
        public ReactiveCommand<Unit, Unit> SaveConfigCommand { get; }
        /// <summary>
        /// Команда загрузки
        /// </summary>
        public ReactiveCommand<Unit, Unit> LoadCommand { get; }
        /// <summary>
        /// Команда закрытия формы
        /// </summary>
        public ReactiveCommand<Unit, Unit> CloseCommand { get; }

        /// <summary>
        /// Shows the order-sending parameters dialog, passing the view manager as an Autofac named
        /// parameter. After ShowDialog returns, it reads the service's current config and copies
        /// its four order-handling values into _config. This way the next SaveConfig writes those
        /// values instead of the ones loaded at start.
        /// </summary>
        private IObservable<Unit> OpenOrderHandlingSettings()
        {
            return Observable.StartAsync(() => Task.Factory.StartNew(() =>
            {
                _dialogService.ShowDialog<OrderSendParametersViewModel>(parameters: new NamedParameter("viewManager",
                    _viewManager));
                // Get is used here rather than Load, so the values come from the service's current
                // config object; _config is only modified, never replaced.
                var config = _configurationService.Get();

                _config.OrderHandlingRule.SendingHallOrders = config.OrderHandlingRule.SendingHallOrders;
                _config.OrderHandlingRule.SendingDeliveryOrders = config.OrderHandlingRule.SendingDeliveryOrders;
                _config.OrderHandlingRule.SendingDeliveryWithoutSource =
                    config.OrderHandlingRule.SendingDeliveryWithoutSource;
                // The value of SourcesForSendig is assigned directly, so both configs refer to the
                // same value.
                _config.OrderHandlingRule.SourcesForSendig = config.OrderHandlingRule.SourcesForSendig;
            }, _tokenSource.Token), RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Loads the config on a thread-pool task, stores it in _config for the other commands, and
        /// then sets every bindable property from it.
        /// </summary>
        private IObservable<Unit> LoadCommandHandle()
        {
            return Observable.StartAsync(() => Task.Factory.StartNew(() =>
            {
                // Load replaces _config with a fresh object, so any earlier order-handling patch
                // on the previous instance is discarded.
                _config = _configurationService.Load();
                Server = _config.FirstSailPlayAccount.Server;
                PinCode = _config.FirstSailPlayAccount.PinCode;
                StoreDepartmentId = _config.FirstSailPlayAccount.StoreDepartmentId;
                StoreDepartmentKey = _config.FirstSailPlayAccount.StoreDepartmentKey;
                // Tags are shown as one comma-joined string: a list ["vip","new"] becomes
                // "vip,new", and a null list becomes an empty string.
                TagsList = string.Join(",", _config.TagList ?? Enumerable.Empty<string>());
                RangeCountCharCardNumber = _config.RangeCountCharCardNumber;
                IsBonusesUse = _config.IsBonusesUse;
                PrintAdditionalInformation = _config.PrintAdditionalInformation;
                AutoShowLoyalty = _config.AutoShowLoyalty;
                DarkMode = _config.DarkMode;
                IsAcceptManualCheckIn = _config.IsAcceptManualCheckIn;
                RegistrationEnabled = _config.RegistrationEnabled;
                HideLoyaltyButton = _config.HideLoyaltyButton;
                SendNomenclatureById = _config.SendNomenclatureById;
                PluginDisabled = _config.PluginDisabled;
                SkipActionChoice = _config.SkipActionChoice;
                SelfCheckInEnabled = _config.SelfCheckInEnabled;
                SelfCheckinQrTemplate = _config.SelfCheckinQrTemplate;
            }, _tokenSource.Token), RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Runs its steps in a fixed order: validate the range, check admin permission, copy the
        /// properties into _config, save, notify, and close the window. A failure at any step stops
        /// the steps after it and is logged.
        /// </summary>
        private void SaveConfig()
        {
            try
            {
                // The pattern matches all digits, such as "16", or two digit runs joined by one
                // dash, such as "10-19". Because each run may be empty, "" and "-" also match,
                // while "12a" and "1-2-3" do not.
                var validationResult = new RangeCountCharValidator("^[\\d]*$|^[\\d]*-[\\d]*$")
                                               .Validate(RangeCountCharCardNumber);

                if (!validationResult.IsValid)
                {
                    _dialogService.ShowNotification(
                                               "Ошибка",
                                               $"Не корректно указана настройка количества символов для номера карты {RangeCountCharCardNumber}, допустимы только цифры, диапозон указываеться через '-'",
                                               "Назад");
                    // An invalid range leaves the config unsaved and the window open, so the user
                    // can correct the value and save again.
                    return;
                }

                //Сохраняем конфигурацию
                if (_viewManager.CheckAdminPermission())
                {
                    // The admin check runs before anything is copied into _config, so a refused
                    // save leaves the shared config object unchanged.
                    try
                    {
                        // The account values go to FirstSailPlayAccount, the same account the load
                        // step reads. The order-handling rules are not set here and keep whatever
                        // _config holds.
                        _config.FirstSailPlayAccount.Server = Server;
                        _config.FirstSailPlayAccount.PinCode = PinCode;
                        _config.FirstSailPlayAccount.StoreDepartmentId = StoreDepartmentId;
                        _config.FirstSailPlayAccount.StoreDepartmentKey = StoreDepartmentKey;
                        _config.SelfCheckInEnabled = SelfCheckInEnabled;
                        _config.SelfCheckinQrTemplate = SelfCheckinQrTemplate;
                        _config.RangeCountCharCardNumber = RangeCountCharCardNumber;
                        // Reverses the comma join from loading without trimming: "vip,,new,"
                        // becomes ["vip","new"], " vip" keeps its space, and a null string gives
                        // an empty list.
                        _config.TagList = TagsList?.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList()
                                          ?? Enumerable.Empty<string>().ToList();
                        _config.IsBonusesUse = IsBonusesUse;
                        _config.PrintAdditionalInformation = PrintAdditionalInformation;
                        _config.AutoShowLoyalty = AutoShowLoyalty;
                        _config.RegistrationEnabled = RegistrationEnabled;
                        _config.DarkMode = DarkMode;
                        _config.IsAcceptManualCheckIn = IsAcceptManualCheckIn;
                        _config.HideLoyaltyButton = HideLoyaltyButton;
                        _config.SendNomenclatureById = SendNomenclatureById;
                        _config.PluginDisabled = PluginDisabled;
                        _config.SkipActionChoice = SkipActionChoice;

                        // Saving comes before the success notice and the close. If Save throws,
                        // the inner catch logs the error, and the notice and close are skipped.
                        _configurationService.Save(_config);
                        _dialogService.ShowNotification("Настройка завершена успешно".ToUpper(),
                                                        "Теперь вы можете использовать возможности системы лояльности SailPlay на iiko",
                                                        "хорошо".ToUpper());

                        // Close must run on the view's UI thread, while SaveConfig runs on a
                        // thread-pool task.
                        Dispatcher.Invoke(() =>
                        {
                            (HostScreen as Sdk.Wpf.ViewModels.AppRouterScreen).View.Close();
                        });
                    }
                    catch (Exception ex)
                    {
                        // Logged at Error level; the window stays open.
                        _logger.Error(ex, "Ошибка при сохранении конфигурации", ex.Message);
                    }
                }
                else
                {
                    // Without admin permission nothing is copied or saved, and the window stays
                    // open.
                    _dialogService.ShowNotification("Ошибка",
                                                    "Для сохранения данных необходимо использовать пин код пользователя с правами администратора.",
                                                    "Назад");
                }
            }
            catch (Exception ex)
            {
                // Catches failures from validation and the notification dialogs, which are outside
                // the inner try.
                _logger.Error(ex, ex.Message);
            }
        }

        private IObservable<Unit> SaveConfigObservable()
        {
            // Runs SaveConfig on a thread-pool task without the shared cancellation token; errors
            // inside SaveConfig are logged by its own catch blocks.
            return Observable.StartAsync(() => Task.Factory.StartNew(SaveConfig), RxApp.MainThreadScheduler);
        }

        #endregion

        #region Implementation of IRoutableViewModel

        /// <inheritdoc />
        public string UrlPathSegment { get; }

        /// <inheritdoc />
        public IScreen HostScreen { get; }

        #endregion
    }
}
