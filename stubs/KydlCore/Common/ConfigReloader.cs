// Replacement for KydlCore (the author's framework mod): watches a config file for hand edits.
using System;
using System.IO;
using BepInEx.Configuration;

namespace KydlCore.Common
{
    /// <summary>Polls a config file and reloads it when it changed on disk.</summary>
    public sealed class ConfigReloader : IDisposable
    {
        private ConfigFile _config;
        private DateTime _written;
        private long _length;

        /// <summary>Starts watching <paramref name="config"/>'s file.</summary>
        public ConfigReloader(ConfigFile config)
        {
            _config = config;
            Remember();
        }

        /// <summary>Reloads the file when its last-write time or length changed since the last look.</summary>
        public void Tick()
        {
            if (_config == null)
            {
                return;
            }
            var file = new FileInfo(_config.ConfigFilePath);
            if (file.Exists && (file.LastWriteTimeUtc != _written || file.Length != _length))
            {
                _config.Reload();
                Remember();
            }
        }

        /// <summary>Stops watching.</summary>
        public void Dispose()
        {
            _config = null;
        }

        private void Remember()
        {
            var file = new FileInfo(_config.ConfigFilePath);
            _written = file.Exists ? file.LastWriteTimeUtc : default;
            _length = file.Exists ? file.Length : 0;
        }
    }
}
