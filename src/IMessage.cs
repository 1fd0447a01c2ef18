/*
 * A cloneable message that exposes its kind as a uint through Type.
 */
using System;

namespace OBBENOR
{
	public interface IMessage : ICloneable
	{
		UInt32 Type { get; }
	}
}
