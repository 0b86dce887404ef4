using System;
using System.IO;
using System.Text;

public static class TempLogger
{
  private static readonly System.Threading.Mutex _mutex =
    new System.Threading.Mutex(false, "ixmeDex");

  public static void Log(string text, params object[] args)
  {
    StringBuilder sb = new StringBuilder();

    sb.AppendFormat("[{0}] ", DateTime.Now);
    sb.AppendFormat(text, args);
    sb.AppendLine();

    WriteTextToFile(sb.ToString());
  }

  private static void WriteTextToFile(string text)
  {
    string path = null;

    try
    {
      string commonLogPath = Path.Combine(Path.GetTempPath(), "ixmeDex");
      path = commonLogPath;

      if (_mutex.WaitOne(TimeSpan.FromMilliseconds(200)))
      {
        try
        {
          if (!File.Exists(path))
            File.WriteAllText(path, text, Encoding.UTF8);
          else
            File.AppendAllText(path, text, Encoding.UTF8);
        }
        finally
        {
          _mutex.ReleaseMutex();
        }
      }
    }
    catch { }
  }
}
