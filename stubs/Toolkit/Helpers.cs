// Replacement for the maker's small Pritebex.Toolkit helpers: network ports, MAC address text,
// folders, pack URIs, garbage collection, and a stand-in for the Windows display topology.
namespace Pritebex.Toolkit
{
  using System;
  using System.IO;
  using System.Linq;
  using System.Net;
  using System.Net.NetworkInformation;
  using System.Net.Sockets;
  using System.Reflection;

  public static class NetHelper
  {
    public static bool GetIsTcpPortAvailable(int port)
    {
      try
      {
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        listener.Stop();
        return true;
      }
      catch (SocketException)
      {
        return false;
      }
    }

    public static int GetRandomAvailableTcpPort()
    {
      var listener = new TcpListener(IPAddress.Loopback, 0);
      listener.Start();
      var port = ((IPEndPoint)listener.LocalEndpoint).Port;
      listener.Stop();
      return port;
    }
  }

  public static class PhysicalAddressFormatter
  {
    /// <summary>
    /// "00-11-22-33-44-55": a form PhysicalAddress.Parse reads back.
    /// </summary>
    public static string ToFriendlyString(PhysicalAddress address)
    {
      return address == null ? null : string.Join("-", address.GetAddressBytes().Select(b => b.ToString("X2")));
    }
  }

  public static class ToolkitExtensions
  {
    public static void CreateRecursively(this DirectoryInfo directory)
    {
      Directory.CreateDirectory(directory.FullName);
    }

    public static Uri GetFullPackUri(this Assembly assembly, string relativePath)
    {
      return new Uri(string.Format("pack://application:,,,/{0};component/{1}", assembly.GetName().Name, relativePath.TrimStart('/')), UriKind.Absolute);
    }
  }

  public static class ExperimentalGC
  {
    public static void Collect()
    {
      GC.Collect();
      GC.WaitForPendingFinalizers();
      GC.Collect();
    }
  }

  public enum SystemDisplayMode
  {
    Unknown,
    Local,
    PrimaryOnly,
    Extended,
    InMirrorMode,
  }

  /// <summary>
  /// Stand-in for the Windows display topology (a host setting, not rebuilt): the mode is kept in
  /// memory and SettingsChanged is raised when it changes.
  /// </summary>
  public static class SystemDisplay
  {
    private static SystemDisplayMode _mode = SystemDisplayMode.Local;

    public static event EventHandler SettingsChanged;

    public static SystemDisplayMode Mode
    {
      get { return _mode; }
      set
      {
        if (_mode != value)
        {
          _mode = value;
          var handler = SettingsChanged;
          if (handler != null)
          {
            handler(null, EventArgs.Empty);
          }
        }
      }
    }
  }
}
