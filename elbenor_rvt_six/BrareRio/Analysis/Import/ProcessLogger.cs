/*
 * Formats process messages tagged with a task type and severity, then sends each one first to any
 * Onlog subscribers and then to the application's message log.
 */
using static BrareRio.Analysis.Import.ProcessManager;

namespace BrareRio.Analysis.Import
{
  public class ProcessLogger
  {
    public delegate void ProcessUpdate(string value);
    /// <summary>
    /// Stays null until a handler subscribes, so each log overload invokes it null-conditionally.
    /// </summary>
    public event ProcessUpdate Onlog = null;

    public enum Level { Info = 0, Warning = 1, Debug = 2, Error = 3, Critical = 4 }

    public ProcessLogger()
    {
    }

    public void log(TaskType tk, string msg, ProcessLogger.Level lv = ProcessLogger.Level.Info)
    {
      var message = makeLogMessage(tk, msg, lv);

      Onlog?.Invoke(message);

      defaultLog(message);
    }

    public void log(System.Tuple<TaskType, string> msg, ProcessLogger.Level lv = ProcessLogger.Level.Info)
    {
      var message = makeLogMessage(msg.Item1, msg.Item2, lv);

      Onlog?.Invoke(message);

      defaultLog(message);
    }

    /// <summary>
    /// Sends the text as given, with no task prefix, and the level argument has no effect.
    /// </summary>
    public void log(string msg, ProcessLogger.Level lv = ProcessLogger.Level.Info)
    {
      Onlog?.Invoke(msg);

      defaultLog(msg);
    }

    private void defaultLog(string msg)
    {
      BrareRio.Application.Instance.logMessage(msg);
    }

    private string makeLogMessage(TaskType tk, string msg, ProcessLogger.Level lv)
    {
      // Info and any unlisted level get no label, so Info gives "tk > msg" while Warning gives "tk
      // > Warning: msg".
      switch (lv)
      {
        case ProcessLogger.Level.Info:
          return $"{tk} > {msg}";
        case ProcessLogger.Level.Warning:
          return $"{tk} > {lv.ToString()}: {msg}";
        case ProcessLogger.Level.Debug:
          return $"{tk} > {lv.ToString()}: {msg}";
        case ProcessLogger.Level.Error:
          return $"{tk} > {lv.ToString()}: {msg}";
        case ProcessLogger.Level.Critical:
          return $"{tk} > {lv.ToString()}: {msg}";
        default:
          return $"{tk} > {msg}";
      }
    }
  }
}
