using Autofac.Core;
using ReactiveUI;

namespace Plugin.Sdk.Wpf.Interfaces
{
    /// <summary>
    /// Сервис окон плагина
    /// </summary>
    public interface IDialogService
    {
        /// <summary>
        /// Модальное окно модели представления
        /// </summary>
        void ShowDialog<TViewModel>(params Parameter[] parameters) where TViewModel : IRoutableViewModel;

        /// <summary>
        /// A message window with one button that closes it. DialogService blocks until then.
        /// </summary>
        void ShowNotification(string title, string message, string buttonText);
    }
}
