// Заглушка API iiko Front (Resto.Front.Api): только то, что вызывает плагин, и простая замена хоста.
using System.Collections.Generic;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.UI
{
    public interface IViewManager
    {
        /// <summary>
        /// Клавиатура iiko: введённое или null при отмене
        /// </summary>
        string ShowKeypad(string title);
    }
}

namespace Resto.Front.Api
{
    public interface IOperationService
    {
        bool IsAdminPin(string pin);
    }

    public static class PluginContext
    {
        public static IOperationService Operations { get; set; }
    }

    /// <summary>
    /// Замена хоста: пин-коды администраторов и ответ клавиатуры задаёт тест или пример
    /// </summary>
    public class FrontHost : IOperationService, IViewManager
    {
        public HashSet<string> AdminPins { get; } = new HashSet<string>();
        public string KeypadAnswer { get; set; }
        public bool IsAdminPin(string pin) => AdminPins.Contains(pin);
        public string ShowKeypad(string title) => KeypadAnswer;
    }
}
