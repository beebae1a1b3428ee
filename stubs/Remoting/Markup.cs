// Replacement for the maker's Pritebex.Remoting markup types: the commands that other programs
// send to the management port, the events it sends back, and their attributes.
namespace Pritebex.Remoting
{
  using System;

  public interface IMarkupCommand
  {
    string Uin { get; }

    string Authorization { get; }
  }

  public interface IMarkupEvent
  {
    string Source { get; set; }

    string Referrer { get; set; }
  }

  public interface IDataHandler<TData, TContext>
  {
    void Process(TData data, TContext context);
  }

  public abstract class MarkupCommandBase<TParameter> : IMarkupCommand
  {
    public TParameter Parameter { get; set; }

    public string Uin { get; set; }

    public string Authorization { get; set; }
  }

  public abstract class MarkupEventBase<TParameter> : IMarkupEvent
  {
    public TParameter Parameter { get; set; }

    public string Source { get; set; }

    public string Referrer { get; set; }
  }

  /// <summary>
  /// The name of a command on the wire.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class MarkupCommandAttribute : Attribute
  {
    public MarkupCommandAttribute(string name)
    {
      Name = name;
    }

    public string Name { get; private set; }
  }

  /// <summary>
  /// The name of an event on the wire.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class MarkupEventAttribute : Attribute
  {
    public MarkupEventAttribute(string name)
    {
      Name = name;
    }

    public string Name { get; private set; }
  }

  /// <summary>
  /// The command type that a handler class or method processes.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
  public sealed class MarkupCommandHandlerAttribute : Attribute
  {
    public MarkupCommandHandlerAttribute(Type commandType)
    {
      CommandType = commandType;
    }

    public Type CommandType { get; private set; }
  }
}
