/*
 * Code-behind for the two XAML views. ViewModel is just DataContext, so when AppRouterScreen
 * assigns it, it sets the binding source.
 */
using Plugin.App.Wpf.ViewModels;
using ReactiveUI;

namespace Plugin.App.Wpf.Views
{
    public partial class SailPlayConfiguratorView : IViewFor<SailPlayConfiguratorViewModel>
    {
        public SailPlayConfiguratorView() => InitializeComponent();
        /// <summary>
        /// The hard cast throws if DataContext holds a non-null object of another type.
        /// </summary>
        public SailPlayConfiguratorViewModel ViewModel { get => (SailPlayConfiguratorViewModel)DataContext; set => DataContext = value; }
        object IViewFor.ViewModel { get => DataContext; set => DataContext = value; }
    }

    public partial class OrderSendParametersView : IViewFor<OrderSendParametersViewModel>
    {
        public OrderSendParametersView() => InitializeComponent();
        public OrderSendParametersViewModel ViewModel { get => (OrderSendParametersViewModel)DataContext; set => DataContext = value; }
        object IViewFor.ViewModel { get => DataContext; set => DataContext = value; }
    }
}
