// Small working replacement for Zenject: only the attribute, the two interfaces and the field
// injection that the module and its start use.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Zenject
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class InjectAttribute : Attribute
    {
    }

    public interface IInitializable
    {
        void Initialize();
    }

    public interface ITickable
    {
        void Tick();
    }

    public class DiContainer
    {
        private readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();

        public void BindInstance<TContract>(TContract instance)
        {
            _instances[typeof(TContract)] = instance;
        }

        /// <summary>
        /// Sets every [Inject] field of the target, private and inherited ones too, from the instance
        /// bound to the field's type.
        /// </summary>
        public void Inject(object injectable)
        {
            for (var type = injectable.GetType(); type != null; type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public |
                                                     BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!field.IsDefined(typeof(InjectAttribute)))
                    {
                        continue;
                    }

                    if (!_instances.TryGetValue(field.FieldType, out var instance))
                    {
                        throw new InvalidOperationException(
                            $"Unable to resolve '{field.FieldType}' while injecting into '{type}.{field.Name}'");
                    }

                    field.SetValue(injectable, instance);
                }
            }
        }
    }
}
