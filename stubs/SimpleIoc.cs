// Replacement for GalaSoft.MvvmLight.Ioc.SimpleIoc (MvvmLightLibs, not served here): a container of one instance per
// type, made by the factory the host registers the first time it is asked for.
using System;
using System.Collections.Generic;

namespace GalaSoft.MvvmLight.Ioc
{
    public class SimpleIoc
    {
        readonly Dictionary<Type, Func<object>> _factories = new Dictionary<Type, Func<object>>();
        readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();

        public static SimpleIoc Default { get; } = new SimpleIoc();

        public void Register<TClass>(Func<TClass> factory) where TClass : class
        {
            lock (this)
            {
                _factories[typeof(TClass)] = factory;
                _instances.Remove(typeof(TClass));
            }
        }

        public TService GetInstance<TService>()
        {
            lock (this)
            {
                object instance;
                if (!_instances.TryGetValue(typeof(TService), out instance))
                {
                    Func<object> factory;
                    if (!_factories.TryGetValue(typeof(TService), out factory))
                        throw new InvalidOperationException("Type not found in cache: " + typeof(TService).FullName);
                    _instances[typeof(TService)] = instance = factory();
                }
                return (TService)instance;
            }
        }
    }
}
