#pragma warning disable CS0436 // Type conflicts with imported type

using System;

namespace Microsoft.CodeAnalysis;

/// The C# compiler normally emits this attribute itself; it is declared here for the .NET 6 build.
internal sealed class EmbeddedAttribute : Attribute
{
}
