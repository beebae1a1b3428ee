/*
 * Finds classes that carry a given registration attribute, using reflection.
 */
namespace DirectConnect
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    /// <summary>
    /// Has no public constructor and no members, so code outside the class cannot create an
    /// instance.
    /// </summary>
    public sealed class Nil
    {
        private Nil() { }
    }

    public class Registration
    {
        public Type Type { get; private set; }
        public object[] Attributes { get; private set; }

        /// <summary>
        /// The search is lazy: assemblies are scanned only as the result is enumerated, and again
        /// on each enumeration.
        /// </summary>
        public static IEnumerable<Registration> Scan<TAttribute>(params Assembly[] assemblies)
            where TAttribute : RegistrationAttribute
        {
            var attributeType = typeof(TAttribute);
            foreach (var a in assemblies)
            {
                foreach (var type in GetLoadableTypes(a))
                {
                    // Structs, interfaces and enums are skipped, even when they carry the
                    // attribute.
                    if (type.IsClass == false)
                        continue;
                    // Inheritance is not followed, so a subclass of a registered class is not
                    // registered itself; attributes derived from TAttribute do match.
                    var attributes = type.GetCustomAttributes(attributeType, false);
                    if (attributes.Length > 0)
                    {
                        yield return new Registration { Type = type, Attributes = attributes };
                    }
                }
            }
        }

        /// <summary>
        /// Where a runtime lacks the assembly of some type's base (Mono has no WPF), the types
        /// that do load are still scanned.
        /// </summary>
        private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }
    }
}
