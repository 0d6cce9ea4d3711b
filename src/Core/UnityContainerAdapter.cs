using System;
using Unity;
using Unity.Exceptions;

namespace TrackerApp.Core
{
    /// <summary>
    /// The app's IUnityContainer over the Unity package. A type mapping builds its instance on the
    /// first Resolve and hands that same instance to every later one; a type or interface that
    /// can't be built resolves to null.
    /// </summary>
    public class UnityContainerAdapter : Interfaces.IUnityContainer
    {
        readonly IUnityContainer container = new UnityContainer();

        public void RegisterType<TFromType, TToType>()
        {
            container.RegisterSingleton(typeof(TFromType), typeof(TToType));
        }

        public void RegisterInstance<TFromType>(Object instance)
        {
            container.RegisterInstance(typeof(TFromType), instance);
        }

        public TToType Resolve<TToType>()
        {
            return (TToType)Resolve(typeof(TToType));
        }

        public Object Resolve(Type TToType)
        {
            try
            {
                return container.Resolve(TToType);
            }
            catch (ResolutionFailedException)
            {
                return null;
            }
        }
    }
}
