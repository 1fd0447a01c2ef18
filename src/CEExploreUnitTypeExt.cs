/*
 * Adds COctetsStream extension methods that write an EExploreUnitType as its int value and read it
 * back by casting the unmarshalled int.
 */
namespace OBBENOR
{
    /// <summary>
    /// 关卡模式下的复合数据类型，是需要支持序列化与反序列化的
    /// </summary>
    public static class CEExploreUnitTypeExt
    {
        public static COctetsStream Marshal(this COctetsStream os, EExploreUnitType e)
        {
            return os.Marshal((int)e);
        }
        public static COctetsStream UnMarshal(this COctetsStream os, ref EExploreUnitType e)
        {
            int n = (int)e;
            os.UnMarshal(ref n);
            e = (EExploreUnitType)n;
            return os;
        }
    }
}
