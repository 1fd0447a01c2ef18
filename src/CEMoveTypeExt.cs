
/*
 * Extension methods that write and read an EMoveType on a COctetsStream as its int value,
 * returning the stream so calls can chain.
 */
namespace OBBENOR
{
    public static class CEMoveTypeExt
    {
        public static COctetsStream Marshal(this COctetsStream os, EMoveType e)
        {
            return os.Marshal((int)e);
        }
        public static COctetsStream UnMarshal(this COctetsStream os, ref EMoveType e)
        {
            int i=(int)e;
            os.UnMarshal(ref i);
            e = (EMoveType)i;
            return os;
        }
    }
}
