/*
 * Contract for data objects: they create fresh and cloned instances, marshal to and from a
 * COctetsStream, clear themselves, and write text to an IStringBuilder.
 */
namespace OBBENOR
{
    public abstract class CData : IMarshallable
    {
        public abstract CData CreateData();
        public abstract CData Clone(); //克隆对象

        public abstract COctetsStream Marshal(COctetsStream os);
        public abstract COctetsStream UnMarshal(COctetsStream os);
        public abstract void Clear();
        public abstract IStringBuilder MarshalString(IStringBuilder sb);
    }
}
