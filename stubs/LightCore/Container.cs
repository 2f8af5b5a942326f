/*
 * Stand-in for the LightCore dependency injection container, which no package registry serves
 * here. It holds only the members this program calls: a registered type is created once through
 * its parameterless constructor and kept, a registered instance is returned as it is, and a
 * factory runs on every Resolve, so its exceptions reach the caller unchanged.
 */
using System;
using System.Collections.Generic;

namespace LightCore
{
    public interface IContainer
    {
        T Resolve<T>();
    }

    public class ContainerBuilder
    {
        private readonly Dictionary<Type, Func<IContainer, object>> _registrations = new Dictionary<Type, Func<IContainer, object>>();

        /// <summary>
        /// Singletons are the only lifecycle this stand-in knows, so the choice is not stored.
        /// </summary>
        public void DefaultControlledBy<TLifecycle>()
        {
        }

        public void Register<T>()
        {
            object instance = null;
            _registrations[typeof(T)] = c =>
            {
                lock (this)
                {
                    return instance ?? (instance = Activator.CreateInstance(typeof(T)));
                }
            };
        }

        public void Register<T>(T instance)
        {
            _registrations[typeof(T)] = c => instance;
        }

        public void Register<T>(Func<IContainer, T> factory)
        {
            _registrations[typeof(T)] = c => factory(c);
        }

        public IContainer Build()
        {
            return new Container(new Dictionary<Type, Func<IContainer, object>>(_registrations));
        }

        private class Container : IContainer
        {
            private readonly Dictionary<Type, Func<IContainer, object>> _registrations;

            public Container(Dictionary<Type, Func<IContainer, object>> registrations)
            {
                _registrations = registrations;
            }

            public T Resolve<T>()
            {
                Func<IContainer, object> create;
                if (!_registrations.TryGetValue(typeof(T), out create))
                {
                    throw new InvalidOperationException("Type not registered: " + typeof(T).FullName);
                }
                return (T)create(this);
            }
        }
    }
}

namespace LightCore.Lifecycle
{
    public class SingletonLifecycle
    {
    }
}
