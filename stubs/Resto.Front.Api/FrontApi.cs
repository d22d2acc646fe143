// Заглушка API iiko Front (Resto.Front.Api): только то, что вызывает плагин, и простая замена хоста.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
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
    public interface IFrontPlugin : IDisposable
    {
    }

    public static class PluginContext
    {
        public static FrontHost Operations { get; set; }
    }

    /// <summary>
    /// Замена хоста; Main — пример: загружает плагин (первый аргумент) и нажимает его кнопки
    /// </summary>
    public class FrontHost : IViewManager
    {
        public HashSet<string> AdminPins { get; } = new HashSet<string>();
        public string KeypadAnswer { get; set; }
        public Dictionary<string, Action<IViewManager>> PluginsMenu { get; } = new Dictionary<string, Action<IViewManager>>();
        public bool IsAdminPin(string pin) => AdminPins.Contains(pin);
        /// <summary>
        /// Shows nothing and ignores the title, returning KeypadAnswer, whereas iiko asks the user
        /// on screen.
        /// </summary>
        public string ShowKeypad(string title) => KeypadAnswer;

        public IDisposable AddButtonToPluginsMenu(string caption, Action<IViewManager> onClick)
        {
            PluginsMenu.Add(caption, onClick);
            var button = new Component();
            button.Disposed += (sender, args) => PluginsMenu.Remove(caption);
            return button;
        }

        public static void Main(string[] args)
        {
            var host = new FrontHost { KeypadAnswer = "1111", AdminPins = { "1111" } };
            PluginContext.Operations = host;
            var type = Assembly.LoadFrom(args[0]).GetTypes().Single(typeof(IFrontPlugin).IsAssignableFrom);
            using ((IDisposable)Activator.CreateInstance(type))
                foreach (var button in host.PluginsMenu.Values.ToList())
                    button(host);
        }
    }
}
