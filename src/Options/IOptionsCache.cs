/*
 * Typed options addressed by category and key. Reads take a fallback value, writes return a bool,
 * and OptionsReseted signals a reset.
 */
using System;
using System.Windows.Controls;
using System.Windows.Threading;

namespace DirectConnect.Options
{
    public interface IOptionsCache
    {
        T GetOption<T>(string category, string key, T fallbackValue);
        bool SetOption<T>(string category, string key, T value);

        event EventHandler OptionsReseted;
    }
}
