/*
 * Loads and saves the application settings as one whole AppConfig object.
 */
using sidekick.Core.Models;

namespace sidekick.Core;

public interface ISettingsRepository
{
    AppConfig LoadConfig();
    void SaveConfig(AppConfig config);
}
