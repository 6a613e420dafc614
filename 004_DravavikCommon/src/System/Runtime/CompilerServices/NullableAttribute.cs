/*
 * Declares two internal attributes that store nullable-reference annotations in metadata.
 * NullableAttribute keeps one flag byte per type position of a member. NullableContextAttribute
 * keeps a single default flag for a whole type or method.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.CodeAnalysis;

namespace System.Runtime.CompilerServices
{
	[CompilerGenerated]
	[Embedded]
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.GenericParameter, AllowMultiple = false, Inherited = false)]
    internal sealed class NullableAttribute : Attribute
	{
        public readonly byte[] NullableFlags;

        /// <summary>
        /// Wraps the single flag in a one-element array, so both constructors give the same storage
        /// shape.
        /// </summary>
        public NullableAttribute(byte flag)
		{
			this.NullableFlags = new byte[]
			{
				flag
			};
		}
		public NullableAttribute(byte[] flags)
		{
			// The array reference is stored as given.
			this.NullableFlags = flags;
		}
	}
}

namespace System.Runtime.CompilerServices
{
	[CompilerGenerated]
	[Embedded]
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Interface | AttributeTargets.Delegate, AllowMultiple = false, Inherited = false)]
    internal sealed class NullableContextAttribute : Attribute
	{
        /// <summary>
        /// One byte applies to the whole annotated type or method.
        /// </summary>
        public readonly byte Flag;

        public NullableContextAttribute(byte flag)
		{
			this.Flag = flag;
		}

	}
}
