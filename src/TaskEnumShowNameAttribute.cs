/*
 * Defines an attribute that attaches a display name to an enum type or to a single enum field, at
 * most once per target.
 */
using System;

namespace OBBENOR
{
    /// <summary>自定义消息类型属性 名称</summary>
    [AttributeUsage(AttributeTargets.Enum | AttributeTargets.Field, AllowMultiple = false)]
    public class TaskEnumShowNameAttribute : System.Attribute
    {
        public readonly string name;

        /// <summary>怎么自定义Attribute
        ///①定义一个继承自Attribute的类（单参数重载）
        ///②添加AttributeUsageAttribute
        ///③构造函数中需要自定义的内容
        ///④自定义的信息（默认构造函数、重载构造函数都可以）
        /// </summary>
        public TaskEnumShowNameAttribute(string s)
        {
            this.name = s;
        }
    }

}
