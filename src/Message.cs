/*
 * Base for messages carrying a numeric Type. Create builds an instance through _Create, which
 * returns null unless overridden, and marks it for caching. Release and Clone do nothing by
 * default; CMessageCacheMgr calls Release before reusing a message.
 */
using System;

namespace OBBENOR
{
    public abstract class Message : IMessage, ICloneable
    {
        public virtual uint Type { get; protected set; }
        public Message Create()
        {
            Message oRet = _Create();

            if(oRet == null)
            {
                return null;
            }

            oRet.NeedCached = true;
            return oRet;
        }
        public virtual Message _Create()
        {
            return null;
        }

        public virtual void Release()
        {

        }

        public Message() { }
        public Message(uint type)
        {
            Type = type;
        }
        public virtual Object Clone()
        {
            return null;
        }

        public bool NeedCached { get; set; }
    }
}
