/*
 * Bit-flag log levels that combine with |; for example ELL_WRN | ELL_CRI is 12, and ELL_ALL is 15.
 */
using System;

namespace OBBENOR
{
	[Flags]
	public enum ELogLevel
	{
		ELL_DBG = 1,
		ELL_INF = 2,
		ELL_WRN = 4,
		ELL_CRI = 8,
		ELL_ALL = ELL_DBG | ELL_INF | ELL_WRN | ELL_CRI,
	}
}
