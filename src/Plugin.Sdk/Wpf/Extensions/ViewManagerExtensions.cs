/*
 * Asks for a pin through the host keypad and has the host check it. A cancelled keypad gives false
 * without asking the host.
 */
using Resto.Front.Api;
using Resto.Front.Api.UI;

namespace Plugin.Sdk.Wpf.Extensions
{
    public static class ViewManagerExtensions
    {
        /// <summary>
        /// Пин-код с клавиатуры iiko принадлежит администратору
        /// </summary>
        public static bool CheckAdminPermission(this IViewManager viewManager)
        {
            var pin = viewManager.ShowKeypad("Пин-код администратора");
            return pin != null && PluginContext.Operations.IsAdminPin(pin);
        }
    }
}
