// Stand-in for BepInEx: a named log source writing to the console and to listeners.
using System;

namespace BepInEx.Logging
{
    /// <summary>A named log source; lines are written as "[Level:Source] message".</summary>
    public class ManualLogSource
    {
        /// <summary>Creates a log source called <paramref name="sourceName"/>.</summary>
        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        /// <summary>Raised for every line: level ("Info", "Warning", "Error", "Debug"), source, message.</summary>
        public static event Action<string, string, string> LogWritten;

        /// <summary>Name shown with every line.</summary>
        public string SourceName { get; }

        /// <summary>Writes an Info line.</summary>
        public void LogInfo(object data) => Log("Info", data);

        /// <summary>Writes a Warning line.</summary>
        public void LogWarning(object data) => Log("Warning", data);

        /// <summary>Writes an Error line.</summary>
        public void LogError(object data) => Log("Error", data);

        /// <summary>Writes a Debug line.</summary>
        public void LogDebug(object data) => Log("Debug", data);

        private void Log(string level, object data)
        {
            string message = data?.ToString();
            Console.WriteLine("[" + level + ":" + SourceName + "] " + message);
            LogWritten?.Invoke(level, SourceName, message);
        }
    }
}
