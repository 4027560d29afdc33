/*
 * Holds one version number given to the constructor and read back through Version; CS0436 is
 * silenced because the same type may also be imported.
 */
#pragma warning disable CS0436 // Type conflicts with imported type

using System;

namespace System.Runtime.CompilerServices;

/// The C# compiler normally emits this attribute itself; it is declared here for the .NET 6 build.
[AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
internal sealed class RefSafetyRulesAttribute : Attribute
{
    public int Version { get; }

    public RefSafetyRulesAttribute(int version) => Version = version;
}
