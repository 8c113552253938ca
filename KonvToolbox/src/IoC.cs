using System;
using System.Collections.Concurrent;

namespace KonvToolbox
{
    /// <summary>
    /// A small container of factories, one per type. Register keeps an existing entry; Create runs
    /// the factory on each call and hands out a new instance.
    /// </summary>
    public class IoC
    {
        private readonly ConcurrentDictionary<Type, Func<IoC, object>> _factories = new ConcurrentDictionary<Type, Func<IoC, object>>();

        public void Register<T>(Func<IoC, T> factory)
        {
            _factories.TryAdd(typeof(T), c => factory(c));
        }

        public T Create<T>()
        {
            if (!_factories.TryGetValue(typeof(T), out var factory))
                throw new InvalidOperationException("Type '" + typeof(T).FullName + "' er ikke registreret");
            return (T)factory(this);
        }
    }
}
