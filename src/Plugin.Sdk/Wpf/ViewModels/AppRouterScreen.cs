/*
 * IScreen that owns its own window. Each change of the router's current view model is resolved
 * through Splat's ViewLocator and set as window content on the window's dispatcher.
 */
using System;
using System.Windows;
using ReactiveUI;

namespace Plugin.Sdk.Wpf.ViewModels
{
    /// <summary>
    /// Экран плагина: окно с представлением текущей модели
    /// </summary>
    public class AppRouterScreen : ReactiveObject, IScreen
    {
        public AppRouterScreen()
        {
            View = new Window { SizeToContent = SizeToContent.WidthAndHeight };
            Router.CurrentViewModel.Subscribe(viewModel => View.Dispatcher.Invoke(() =>
            {
                // A null view model, or one with no registered view, clears the content.
                var view = viewModel == null ? null : ViewLocator.Current.ResolveView(viewModel);
                if (view != null) view.ViewModel = viewModel;
                View.Content = view;
            }));
        }

        public Window View { get; }

        public RoutingState Router { get; } = new RoutingState();
    }
}
