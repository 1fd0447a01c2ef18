/*
 * Parse reads an untyped value and reports success as a bool.
 */
namespace OBBENOR
{
	/// <summary>
	/// 调入辅助别名接口
	/// </summary>
	public interface IAlias<T>
	{
		bool Parse(object value);
	}
}
