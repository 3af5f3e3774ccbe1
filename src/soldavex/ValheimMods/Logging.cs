using BepInEx.Logging;

namespace soldavex.ValheimMods {
  // Writes through BepInEx's log; a line shows when its level is at or above the level set in
  // Cfg.debugLevel, or the level given here until the settings are bound.
  public class Logging {
    public enum LogLevels
    {
      Debug,
      Info,
      Warning,
      Error
    }

    private readonly ManualLogSource source;
    private readonly LogLevels level;

    private Logging(LogLevels level, string name)
    {
      this.level = level;
      source = Logger.CreateLogSource(name);
    }

    public static Logging GetLogger(LogLevels level, string name)
    {
      return new Logging(level, name);
    }

    public LogLevels Level => Cfg.debugLevel != null ? Cfg.debugLevel.Value : level;

    public void Debug(string message)
    {
      if (Level <= LogLevels.Debug)
      {
        source.LogDebug(message);
      }
    }

    public void Info(string message)
    {
      if (Level <= LogLevels.Info)
      {
        source.LogInfo(message);
      }
    }
  }
}
