/*
 * Opens each window on a new STA thread and blocks the caller until that window closes. ShowDialog
 * hosts a view model in a new AppRouterScreen. It resolves the view model from the injected scope
 * with the caller's parameters plus the screen as IScreen. It also points
 * RxApp.MainThreadScheduler at that window's dispatcher until the window closes.
 */
using System;
using System.Linq;
using System.Reactive.Concurrency;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Autofac;
using Autofac.Core;
using Plugin.Sdk.Wpf.Interfaces;
using Plugin.Sdk.Wpf.ViewModels;
using ReactiveUI;

namespace Plugin.Sdk.Wpf
{
    /// <summary>
    /// Окна плагина на WPF, каждое в своём STA-потоке
    /// </summary>
    public class DialogService : IDialogService
    {
        private readonly ILifetimeScope _scope;

        public DialogService(ILifetimeScope scope)
        {
            _scope = scope;
        }

        public void ShowDialog<TViewModel>(params Parameter[] parameters) where TViewModel : IRoutableViewModel =>
            RunOnStaThread(() =>
            {
                var screen = new AppRouterScreen();
                var scheduler = RxApp.MainThreadScheduler;
                // The swap is global for ReactiveUI, and the previous scheduler is restored once
                // the modal window returns.
                RxApp.MainThreadScheduler = new DispatcherScheduler(screen.View.Dispatcher);
                var viewModel = _scope.Resolve<TViewModel>(parameters.Append(new TypedParameter(typeof(IScreen), screen)));
                // Subscribe makes the navigation run, and the new current view model becomes the
                // window's content.
                screen.Router.Navigate.Execute(viewModel).Subscribe();
                screen.View.ShowDialog();
                RxApp.MainThreadScheduler = scheduler;
            });

        public void ShowNotification(string title, string message, string buttonText) =>
            RunOnStaThread(() =>
            {
                var window = new Window { Title = title, SizeToContent = SizeToContent.WidthAndHeight };
                var button = new Button { Content = buttonText };
                button.Click += (sender, args) => window.Close();
                window.Content = new StackPanel { Children = { new TextBlock { Text = message }, button } };
                window.ShowDialog();
            });

        private static void RunOnStaThread(ThreadStart action)
        {
            var thread = new Thread(action);
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Join makes both methods synchronous, so Save in the order page waits here until the
            // notification is dismissed.
            thread.Join();
        }
    }
}
