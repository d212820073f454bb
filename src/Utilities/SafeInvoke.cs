/*
 * Extension methods that invoke an Action or Action<T> only when it is not null, and do nothing
 * otherwise.
 */
using System;

namespace Fennelia.Utilities
{
    public static class SafeInvokeExtensions
    {
        public static void SafeInvoke(this Action action)
        {
            action?.Invoke();
        }

        public static void SafeInvoke<T>(this Action<T> action, T argument)
        {
            action?.Invoke(argument);
        }
    }
}
