// Replacement for the maker's Pritebex.Remoting management server: a TCP server on 127.0.0.1
// that takes one XML command a line and writes one XML event a line to every client.
namespace Pritebex.Remoting
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.IO;
  using System.Linq;
  using System.Net;
  using System.Net.Sockets;
  using System.Reflection;
  using System.Text;
  using System.Threading;
  using System.Windows.Threading;
  using System.Xml;
  using System.Xml.Linq;
  using System.Xml.Serialization;

  /// <summary>
  /// The wire format: a command is &lt;Command Name=".." Uin=".." Authorization=".."&gt;parameter&lt;/Command&gt;,
  /// an event &lt;Event Name=".." Source=".." Referrer=".."&gt;parameter&lt;/Event&gt;, the parameter
  /// written by XmlSerializer (none for Nil), one message a line.
  /// </summary>
  internal static class MarkupFormat
  {
    public static string Write(object message, string element, string name, params XAttribute[] attributes)
    {
      var root = new XElement(element, new XAttribute("Name", name), attributes.Where(a => a.Value != null));
      var parameter = message.GetType().GetProperty("Parameter").GetValue(message, null);
      if (parameter != null)
      {
        var doc = new XDocument();
        using (var writer = doc.CreateWriter())
        {
          new XmlSerializer(parameter.GetType()).Serialize(writer, parameter);
        }

        root.Add(doc.Root);
      }

      return root.ToString(SaveOptions.DisableFormatting);
    }

    public static object Read(XElement root, Type messageType)
    {
      var message = Activator.CreateInstance(messageType);
      foreach (var attribute in root.Attributes().Where(a => a.Name != "Name"))
      {
        var property = messageType.GetProperty(attribute.Name.LocalName);
        if (property != null)
        {
          property.SetValue(message, attribute.Value, null);
        }
      }

      var content = root.Elements().FirstOrDefault();
      if (content != null)
      {
        var parameter = messageType.GetProperty("Parameter");
        using (var reader = content.CreateReader())
        {
          parameter.SetValue(message, new XmlSerializer(parameter.PropertyType).Deserialize(reader), null);
        }
      }

      return message;
    }
  }

  /// <summary>
  /// Maps a command's name to the handler registered for its type.
  /// </summary>
  public class MarkupCommandProcessor<TData, TContext>
  {
    private readonly Dictionary<string, KeyValuePair<Type, Action<TData, TContext>>> _handlers = new Dictionary<string, KeyValuePair<Type, Action<TData, TContext>>>();

    public void AddCommandHandler<THandler>() where THandler : IDataHandler<TData, TContext>, new()
    {
      var handler = new THandler();
      Add(typeof(THandler), handler.Process);
    }

    public void AddCommandHandler(Action<TData, TContext> handler)
    {
      Add(handler.Method, handler);
    }

    /// <summary>
    /// Runs the handler of one command line; an unknown or unreadable command is only traced.
    /// </summary>
    internal void Process(string line, TContext context)
    {
      try
      {
        var root = XElement.Parse(line);
        KeyValuePair<Type, Action<TData, TContext>> entry;
        if (root.Name != "Command" || !_handlers.TryGetValue((string)root.Attribute("Name") ?? string.Empty, out entry))
        {
          Trace.WriteLine("Remoting: unknown command " + line);
          return;
        }

        entry.Value((TData)MarkupFormat.Read(root, entry.Key), context);
      }
      catch (Exception e)
      {
        Trace.WriteLine("Remoting: unable to process " + line + ": " + e);
      }
    }

    private void Add(MemberInfo member, Action<TData, TContext> handler)
    {
      var commandType = ((MarkupCommandHandlerAttribute)Attribute.GetCustomAttribute(member, typeof(MarkupCommandHandlerAttribute))).CommandType;
      var name = ((MarkupCommandAttribute)Attribute.GetCustomAttribute(commandType, typeof(MarkupCommandAttribute))).Name;
      _handlers[name] = new KeyValuePair<Type, Action<TData, TContext>>(commandType, handler);
    }
  }

  /// <summary>
  /// Runs the data filters on an event, then writes it to every connected client.
  /// </summary>
  public class MarkupEventTransmitter<TData, TContext>
  {
    private readonly List<Func<TData, TContext, bool>> _filters = new List<Func<TData, TContext, bool>>();
    private readonly List<StreamWriter> _clients = new List<StreamWriter>();

    public void AddDataFilter(Func<TData, TContext, bool> filter)
    {
      _filters.Add(filter);
    }

    public void SendData(TData data, TContext context)
    {
      if (_filters.Any(filter => !filter(data, context)))
      {
        return;
      }

      var markupEvent = (IMarkupEvent)data;
      var name = ((MarkupEventAttribute)Attribute.GetCustomAttribute(data.GetType(), typeof(MarkupEventAttribute))).Name;
      var line = MarkupFormat.Write(data, "Event", name, new XAttribute("Source", markupEvent.Source ?? string.Empty), new XAttribute("Referrer", markupEvent.Referrer ?? string.Empty));
      lock (_clients)
      {
        foreach (var client in _clients.ToArray())
        {
          try
          {
            client.WriteLine(line);
          }
          catch (Exception)
          {
            _clients.Remove(client);
          }
        }
      }
    }

    internal void AddClient(StreamWriter client)
    {
      lock (_clients)
      {
        _clients.Add(client);
      }
    }

    internal void RemoveClient(StreamWriter client)
    {
      lock (_clients)
      {
        _clients.Remove(client);
      }
    }
  }

  public abstract class ManagementBase<TContext> : IDisposable
  {
    private readonly int _port;
    private readonly Dispatcher _dispatcher;
    private readonly List<TcpClient> _clients = new List<TcpClient>();
    private TcpListener _listener;

    protected ManagementBase(int port)
    {
      _port = port;
      _dispatcher = Dispatcher.CurrentDispatcher;
      EventTransmitter = new MarkupEventTransmitter<IMarkupEvent, TContext>();
      CommandProcessor = new MarkupCommandProcessor<IMarkupCommand, TContext>();
    }

    protected abstract TContext Context { get; }

    protected MarkupEventTransmitter<IMarkupEvent, TContext> EventTransmitter { get; private set; }

    protected MarkupCommandProcessor<IMarkupCommand, TContext> CommandProcessor { get; private set; }

    protected virtual void ConfigureEventTransmitter()
    {
    }

    protected virtual void ConfigureCommandProcessor()
    {
    }

    /// <summary>
    /// Configures the transmitter and processor, then listens on 127.0.0.1 at the port.
    /// </summary>
    protected void Initialize()
    {
      ConfigureEventTransmitter();
      ConfigureCommandProcessor();
      try
      {
        _listener = new TcpListener(IPAddress.Loopback, _port);
        _listener.Start();
        new Thread(AcceptClients) { IsBackground = true, Name = "Management" }.Start();
      }
      catch (SocketException e)
      {
        _listener = null;
        Trace.WriteLine("Remoting: unable to listen on port " + _port + ": " + e.Message);
      }
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
      if (_listener != null)
      {
        _listener.Stop();
        _listener = null;
      }

      lock (_clients)
      {
        _clients.ForEach(c => c.Close());
        _clients.Clear();
      }
    }

    private void AcceptClients()
    {
      try
      {
        while (true)
        {
          var client = _listener.AcceptTcpClient();
          lock (_clients)
          {
            _clients.Add(client);
          }

          new Thread(() => Serve(client)) { IsBackground = true }.Start();
        }
      }
      catch (Exception)
      {
        // The listener was stopped.
      }
    }

    private void Serve(TcpClient client)
    {
      var stream = client.GetStream();
      var writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true };
      EventTransmitter.AddClient(writer);
      try
      {
        using (var reader = new StreamReader(stream, Encoding.UTF8))
        {
          string line;
          while ((line = reader.ReadLine()) != null)
          {
            var command = line;
            if (command.Trim().Length > 0)
            {
              _dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => CommandProcessor.Process(command, Context)));
            }
          }
        }
      }
      catch (Exception)
      {
        // The client has gone.
      }
      finally
      {
        EventTransmitter.RemoveClient(writer);
        lock (_clients)
        {
          _clients.Remove(client);
        }

        client.Close();
      }
    }
  }
}
