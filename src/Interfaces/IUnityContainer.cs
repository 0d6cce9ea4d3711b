using System;

namespace TrackerApp.Interfaces
{
    /// <summary>
    /// Container used for registering all dependencies and resolving them through Container.Resolve<T>()
    /// </summary>
    public interface IUnityContainer
    {
        /// <summary>
        /// Maps an interface to the type built on Resolve.
        /// </summary>
        void RegisterType<TFromType, TToType>();

        /// <summary>
        /// Resolve returns this same instance each time.
        /// </summary>
        void RegisterInstance<TFromType>(Object instance);

        /// <summary>
        /// Resolves by generic type.
        /// </summary>
        TToType Resolve<TToType>();

        /// <summary>
        /// Untyped resolve for types known only at run time.
        /// </summary>
        Object Resolve(Type TToType);
    }
}
