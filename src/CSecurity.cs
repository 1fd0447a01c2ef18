/*
 * Base for byte transforms with three Update overloads, over an array range, an array prefix or a
 * slice; SetParameter receives the key and does nothing by default.
 */
namespace OBBENOR
{
    public abstract class CSecurity
    {
        public abstract void Update(byte[] pData, uint dwBeginIndex, uint dwLen);
        public abstract void Update(byte[] pData, uint dwLen);
        public abstract void Update(ArraySlice<byte> slice);

        //一开始用于设置密钥 
        public virtual void SetParameter(COctets o)
        {

        }


    }

}
