/*
 * Finds every type in the loaded assemblies that is assignable to the given type. It leaves out
 * that type itself and any type with no public instance constructor, such as interfaces.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZENRIVAN.Common.Utils
{
    public class ReflectionUtils
    {
        public static List<Type> CollectImplementorTypes(Type type)
        {
            var types = new List<Type>();

            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (var assembly in assemblies)
            {
                try
                {
                    // An assembly whose types cannot be loaded is skipped whole.
                    var assemblyTypes = assembly.GetTypes();
                    types.AddRange(assemblyTypes.Where(p => type.IsAssignableFrom(p) && p != type && p.GetConstructors().Length > 0));
                }
                catch (Exception)
                {
                }
            }
            
            return types;
        }
    }
}
