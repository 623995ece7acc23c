using System;
using System.IO;
using Newtonsoft.Json;
using sidekick.Core;
using sidekick.Core.Models;

namespace sidekick.Infra
{
    /// <summary>
    /// Keeps the whole AppConfig in one JSON file in the AppData folder that App.cs logs to.
    /// </summary>
    public class JsonSettingsRepository : ISettingsRepository
    {
        /// <summary>
        /// Replace makes the loaded lists take the place of AppConfig's default slots instead of
        /// being appended to them.
        /// </summary>
        private static readonly JsonSerializerSettings SerializerSettings = new()
        {
            ObjectCreationHandling = ObjectCreationHandling.Replace
        };

        private readonly string _filePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "sideKick", "config.json");

        /// <summary>
        /// A missing file, or one that cannot be read or parsed, gives a new AppConfig.
        /// </summary>
        public AppConfig LoadConfig()
        {
            try
            {
                if (File.Exists(_filePath))
                {
                    var config = JsonConvert.DeserializeObject<AppConfig>(File.ReadAllText(_filePath), SerializerSettings);
                    if (config != null) return config;
                }
            }
            catch (Exception) { }
            return new AppConfig();
        }

        public void SaveConfig(AppConfig config)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_filePath)!);
            File.WriteAllText(_filePath, JsonConvert.SerializeObject(config, Formatting.Indented, SerializerSettings));
        }
    }
}
