/*
 * Builds the list of choices for a string field that names a coroutine on a world map script. It
 * uses reflection over every subclass of WorldMapScript in that class's assembly and offers each
 * public instance method declared on the subclass itself. A method qualifies if it takes no
 * arguments, or exactly one argument whose type can hold the type given to the constructor.
 */
namespace BravelandOnline
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;

    /// <summary>
    /// Поле с именем корутины скрипта миркарты, которую ивент запускает с собой (типа type) в аргументе.
    /// </summary>
    public class WorldMapEventAttribute : StringSelectAttribute
    {
        /// <summary>
        /// The argument type a qualifying method may accept. Any parameter type it can be assigned
        /// to also qualifies, such as a base class of it.
        /// </summary>
        private readonly Type _type;

        public WorldMapEventAttribute(Type type)
        {
            _type = type;
        }

        public override void FillItems(List<KeyValuePair<string, string>> items)
        {
            foreach (Type t in typeof(WorldMapScript).Assembly.GetTypes())
            {
                if (!t.IsSubclassOf(typeof(WorldMapScript)))
                    continue;
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    ParameterInfo[] p = m.GetParameters();
                    // && binds tighter than ||, so a method with no parameters always qualifies.
                    // The method name is both the key and the shown label, so methods with the
                    // same name on two scripts appear twice.
                    if (p.Length == 0 || p.Length == 1 && p[0].ParameterType.IsAssignableFrom(_type))
                        items.Add(new KeyValuePair<string, string>(m.Name, m.Name));
                }
            }
        }
    }
}
