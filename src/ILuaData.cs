/*
 * Packs, unpacks and reads Lua data at an offset in a native buffer given as an IntPtr, and
 * reports each result as a bool.
 */
using System;

namespace OBBENOR
{
	/// <summary>
	/// 定义与Lua通讯时所发送或接收数据的打包和解包接口
	/// </summary>
	public interface ILuaData
	{
		bool PackLuaData(IntPtr buff, int offset);

		bool UnPackLuaData(IntPtr buff, int offset);

		bool GetLuaData(IntPtr buff, int offset);
	}
}
