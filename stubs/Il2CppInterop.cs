/*
 * Stand-in for Il2CppInterop's runtime helpers: on a managed runtime a type is its own Il2Cpp type,
 * and a delegate converts by binding the same method and target to the wanted delegate type.
 */
using System;

namespace Il2CppInterop.Runtime
{
    public static class Il2CppType
    {
        public static Type Of<T>()
        {
            return typeof(T);
        }
    }

    public static class DelegateSupport
    {
        public static T ConvertDelegate<T>(Delegate d) where T : Delegate
        {
            return (T)Delegate.CreateDelegate(typeof(T), d.Target, d.Method);
        }
    }
}
