using System;

namespace NativeInterop
{
    /// <summary>
    /// Marks the classes whose native entry points (fields with NativeLibraryAttribute) are bound
    /// when the engine starts (see GbInit).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = true)]
    internal sealed class BindNativeMethodsAttribute : Attribute
    {
    }
}
