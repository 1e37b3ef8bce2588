/*
 * The core plug-in's log: plug-ins hand it their log source once, then write through it.
 */
using BepInEx.Logging;

namespace EveNavD.Core
{
    /// <summary>Shared log that writes to the log source last handed to Add.</summary>
    public static class Log
    {
        private static ManualLogSource _sink;

        public static void Add(ManualLogSource source)
        {
            _sink = source;
        }

        public static void Warn(string message)
        {
            if (_sink != null)
            {
                _sink.LogWarning(message);
            }
        }

        public static void Error(string message)
        {
            if (_sink != null)
            {
                _sink.LogError(message);
            }
        }
    }
}
