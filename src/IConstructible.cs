/*
 * Gives an instance a single parameterless Constructor method to run its setup.
 */
namespace OBBENOR
{
	/// <summary>
	/// 调入辅助构造接口
	/// </summary>
	public interface IConstructible
	{
		void Constructor();
	}
}
