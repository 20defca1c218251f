using System;
using Evvavan.Properties;

namespace Evvavan.Dependencies
{
    public interface IApplicationConfigurator
    {
        /// <summary>
        /// Current settings; changes should go through Edit and then Save.
        /// </summary>
        Settings Settings { get; }
        
        /// <summary>
        /// A generic edit method that handles editing app configuration <see cref="Settings"/>
        /// </summary>
        void Edit(Action<Settings> edit);

        /// <summary>
        /// Saves all app configuration <see cref="Settings"/> at one.
        /// </summary>
        void Save();
    }
}
