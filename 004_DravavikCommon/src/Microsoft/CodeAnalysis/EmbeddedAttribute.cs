/*
 * Declares an empty, sealed, internal marker attribute with no behavior.
 */
namespace Microsoft.CodeAnalysis
{
    using System;

	internal sealed class EmbeddedAttribute : Attribute
	{
	}
}
