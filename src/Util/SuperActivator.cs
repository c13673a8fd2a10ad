/*
 * Wraps Activator.CreateInstance, which picks a public constructor that matches the given
 * arguments.
 */
using System;

namespace Ixtarex.Util
{
    public static class SuperActivator
    {
        public static object CreateInstance(Type type, params object[] arguments)
        {
                return Activator.CreateInstance(type, arguments);
        }
    }
}
