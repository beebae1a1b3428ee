// Replacement for the maker's Pritebex.Toolkit.Logging: the logger interface and the trace, file
// and composite loggers that DirectConnect's Bootstrapper creates.
namespace Pritebex.Toolkit.Logging
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Globalization;
  using System.IO;

  public enum Category
  {
    Info,
    Warn,
    Error,
  }

  [Flags]
  public enum LoggingType
  {
    Disable = 0,
    Trace = 1,
    File = 2,
  }

  public interface ILogger
  {
    void Log(Category category, string message);
  }

  public class TraceLogger : ILogger
  {
    public void Log(Category category, string message)
    {
      System.Diagnostics.Trace.WriteLine(message, category.ToString());
    }
  }

  /// <summary>
  /// Appends time, category and message to a file, creating its folder.
  /// </summary>
  public class FileLogger : ILogger, IDisposable
  {
    private readonly StreamWriter _writer;

    public FileLogger(string path)
    {
      Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
      _writer = new StreamWriter(path, true) { AutoFlush = true };
    }

    public void Log(Category category, string message)
    {
      lock (_writer)
      {
        _writer.WriteLine("{0} [{1}] {2}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture), category, message);
      }
    }

    public void Dispose()
    {
      lock (_writer)
      {
        _writer.Dispose();
      }
    }
  }

  public class CompositeLogger : ILogger, IDisposable
  {
    private readonly List<ILogger> _loggers = new List<ILogger>();

    public void AddLogger(ILogger logger)
    {
      _loggers.Add(logger);
    }

    public void Log(Category category, string message)
    {
      foreach (var logger in _loggers)
      {
        logger.Log(category, message);
      }
    }

    public void Dispose()
    {
      foreach (var logger in _loggers)
      {
        var disposable = logger as IDisposable;
        if (disposable != null)
        {
          disposable.Dispose();
        }
      }
    }
  }
}
