// Stand-in for Prism.Modularity (not served): modules and the catalog the bootstrapper starts them from.
using System;
using System.Collections.Generic;

namespace Prism.Modularity
{
    /// <summary>A part of the application that registers its types and starts its work.</summary>
    public interface IModule
    {
        void Initialize();
    }

    public interface IModuleCatalog
    {
        /// <summary>The module classes, in the order they were added.</summary>
        IEnumerable<Type> Modules { get; }
    }

    public class ModuleCatalog : IModuleCatalog
    {
        private readonly List<Type> _modules = new List<Type>();

        public IEnumerable<Type> Modules => _modules;

        public void AddModule(Type moduleType)
        {
            _modules.Add(moduleType);
        }
    }
}
