using System;
using System.Collections.Concurrent;

namespace KonvToolbox
{
    /// <summary>
    /// A small container of factories, one per type. Register keeps an existing entry, so a caller
    /// that wants its own factory calls UnRegister first; Create runs the factory on each call and
    /// hands out a new instance.
    /// </summary>
    public class IoC
    {
        private readonly ConcurrentDictionary<Type, Func<IoC, object>> _factories = new ConcurrentDictionary<Type, Func<IoC, object>>();

        public void Register<T>(Func<IoC, T> factory)
        {
            _factories.TryAdd(typeof(T), c => factory(c));
        }

        public void UnRegister<T>()
        {
            _factories.TryRemove(typeof(T), out _);
        }

        public T Create<T>()
        {
            if (!_factories.TryGetValue(typeof(T), out var factory))
                throw new InvalidOperationException("Type '" + typeof(T).FullName + "' er ikke registreret");
            return (T)factory(this);
        }
    }

    /// <summary>
    /// Shared named containers: every caller asking for the same name gets the same IoC.
    /// </summary>
    public class IocHandler
    {
        public static IocHandler Instance { get; } = new IocHandler();

        private readonly ConcurrentDictionary<string, IoC> _containers = new ConcurrentDictionary<string, IoC>();

        public IoC GetIoC(string name)
        {
            return _containers.GetOrAdd(name, n => new IoC());
        }
    }
}
