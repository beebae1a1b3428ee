/*
 * Describes an options entry by its category, the Type of its view, and an order index.
 */
using System;
using System.Windows.Controls;
using System.Windows.Threading;
namespace DirectConnect.Options
{
    public interface OptionRegistration
    {
        string Category { get; }
        Type ViewType { get; }
        int OrderIndex { get; }
    }
}
