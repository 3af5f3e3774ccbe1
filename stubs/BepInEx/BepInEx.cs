// Stand-in for the BepInEx plugin loader: the plugin base class, its attributes and a log source
// that prints. The host (an example or a test) adds the plugin with GameObject.AddComponent,
// which runs its Awake as BepInEx does.
using System;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; }
        public string GUID { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInProcess : Attribute
    {
        public BepInProcess(string ProcessName) { }
    }

    public static class Paths
    {
        /// <summary>Folder of the plugins' .cfg files: BepInEx/config under the working folder unless the host sets it.</summary>
        public static string ConfigPath = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin metadata = GetType().GetCustomAttribute<BepInPlugin>();
            Info = new PluginInfo { Metadata = metadata };
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), false);
        }

        public PluginInfo Info { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    [Flags]
    public enum LogLevel
    {
        Info = 16, Debug = 32
    }

    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) { SourceName = sourceName; }
        public string SourceName { get; }

        /// <summary>Every line written, as BepInEx's console shows it; hosts may listen.</summary>
        public static event Action<string> LineWritten;

        public void Log(LogLevel level, object data)
        {
            string line = $"[{level,-7}:{SourceName,10}] {data}";
            Console.WriteLine(line);
            LineWritten?.Invoke(line);
        }
        public void LogDebug(object data) => Log(LogLevel.Debug, data);
        public void LogInfo(object data) => Log(LogLevel.Info, data);
    }

    public static class Logger
    {
        public static ManualLogSource CreateLogSource(string sourceName) => new ManualLogSource(sourceName);
    }
}
