using System.IO;
using System.Threading;
using BepInEx.Configuration;

namespace PersonalChestHeeler.Configuration
{
    /// <summary>
    /// Watches the config file and reloads it once the file has stopped changing for the given
    /// delay, so a burst of writes gives one reload.
    /// </summary>
    public class ConfigFileWatcher
    {
        /// <summary>
        /// The plugin discards the watcher it builds, so this reference keeps the newest one alive
        /// for as long as the plugin runs.
        /// </summary>
        private static ConfigFileWatcher? _current;

        private readonly FileSystemWatcher _watcher;
        private readonly Timer _reloadTimer;
        private readonly long _delayMilliseconds;

        public ConfigFileWatcher(ConfigFile config, long delayMilliseconds)
        {
            _delayMilliseconds = delayMilliseconds;
            _reloadTimer = new Timer(_ => config.Reload(), null, Timeout.Infinite, Timeout.Infinite);
            _watcher = new FileSystemWatcher(Path.GetDirectoryName(config.ConfigFilePath), Path.GetFileName(config.ConfigFilePath))
            {
                NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.Size | NotifyFilters.FileName
            };
            _watcher.Changed += OnFileChanged;
            _watcher.Created += OnFileChanged;
            _watcher.Renamed += OnFileChanged;
            _watcher.EnableRaisingEvents = true;
            _current = this;
        }

        private void OnFileChanged(object sender, FileSystemEventArgs e)
        {
            // Each change restarts the countdown; the reload runs only after a quiet delay.
            _reloadTimer.Change(_delayMilliseconds, Timeout.Infinite);
        }
    }
}
