/*
 * Reports whether a type is assignable to another type, using IsAssignableFrom.
 */
using System;

namespace Meltalix.Cache.Client
{
    internal class Common
    {
        public static bool IsImplementInterface(Type type, Type interfaceType)
        {
            return interfaceType.IsAssignableFrom(type);
        }
    }
}
