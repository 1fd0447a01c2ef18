/*
 * Bridges to Lua: it sets globals, calls functions by name with one or two typed arguments or a
 * params array, or through a function handle, and runs or undoes files and strings. It also
 * manages search paths and converts between Lua tables and dictionaries.
 */
using System.Collections;

namespace OBBENOR
{
	public interface ILuaCallBack
	{
		bool SetLuaGlobalVariable(string strVariableName, object val);

		void CallLuaFunction<P1>(string strFuncName, P1 p1);

		TResult CallLuaFunction<TResult, P1>(string strFuncName, P1 p1);

		void CallLuaFunction<P1, P2>(string strFuncName, P1 p1, P2 p2);

		TResult CallLuaFunction<TResult, P1, P2>(string strFuncName, P1 p1, P2 p2);

		object[] CallLuaFunction(string strFuncName, params object[] oArgs);

		object[] CallLuaFunctionByHandle(object oFunc, params object[] oArgs);

		bool DoLuaFile(string strLuaFile);

		bool UndoLuaFile(string strLuaFile);

		object[] DoLuaString(string strLua);

		bool IsLuaFunctionExists(string name);

		void AddLuaPath(string path);

		void RemoveLuaPath(string path);

		object ConvertToTable(IDictionary dict);

		bool ConvertFromTable(object table, IDictionary dict);

		/// <summary>
		/// This overload hands each key and value pair to action instead of filling a dictionary.
		/// </summary>
		bool ConvertFromTable<K, V>(object table, System.Action<K, V> action);
	}
}
