using System.IO;
using Newtonsoft.Json;

namespace Plugin.Sdk.Services
{
    /// <summary>
    /// Конфигурация плагина в JSON-файле
    /// </summary>
    public class RemoteConfigurationService<T> where T : class, new()
    {
        private readonly string _path;
        /// <summary>
        /// Get hands out this shared object, so a change made through it is seen by every caller
        /// until Load or Save replaces it.
        /// </summary>
        private T _current;

        public RemoteConfigurationService(string path)
        {
            _path = path;
        }

        /// <summary>
        /// Читает конфигурацию (новую, если её нет); Save и Load задают текущую для Get
        /// </summary>
        public T Load() =>
            _current = File.Exists(_path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(_path)) : new T();

        public T Get() => _current ?? Load();

        /// <summary>
        /// Writes first, so a failed write leaves the cached config unchanged.
        /// </summary>
        public void Save(T config)
        {
            File.WriteAllText(_path, JsonConvert.SerializeObject(config, Formatting.Indented));
            _current = config;
        }
    }
}
