using System;
using Pritebex.Toolkit;

namespace DirectConnect
{
    /// <summary>
    /// Environment for the DirectConnect Module.
    /// </summary>
    public sealed class DCEnviroment : IDCEnviroment
    {
        /// <summary>
        /// Returns the fallback when Settings has no value for the key.
        /// </summary>
        public T AppGet<T>(string key, T fallback)
        {
            return Settings.Get<T>(key, fallback);
        }
    }
}
