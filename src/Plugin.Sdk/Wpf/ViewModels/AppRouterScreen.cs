using System;
using System.Windows;
using ReactiveUI;

namespace Plugin.Sdk.Wpf.ViewModels
{
    /// <summary>
    /// Экран плагина: окно с представлением текущей модели представления
    /// </summary>
    public class AppRouterScreen : ReactiveObject, IScreen
    {
        /// <summary>
        /// Конструктор; вызывается в потоке окна
        /// </summary>
        public AppRouterScreen()
        {
            View = new Window { SizeToContent = SizeToContent.WidthAndHeight, Title = "SailPlay" };
            Router.CurrentViewModel.Subscribe(viewModel => View.Dispatcher.Invoke(() =>
            {
                var view = viewModel == null ? null : ViewLocator.Current.ResolveView(viewModel);
                if (view != null) view.ViewModel = viewModel;
                View.Content = view;
            }));
        }

        /// <summary>
        /// Окно
        /// </summary>
        public Window View { get; }

        /// <inheritdoc />
        public RoutingState Router { get; } = new RoutingState();
    }
}
