/*
 * Pools Message objects. CreateMessage pops the front of the free queue, first creating and
 * queueing a new T if the queue is empty. Release resets a message and pushes it back. Both queues
 * are built lazily by _InitData, so after Clear drops them the next call starts fresh. The free
 * queue is shared by all types and its front is cast with as, so a free object of another type
 * comes back as null.
 */
namespace OBBENOR
{
    //消息缓存管理器
    public class CMessageCacheMgr
    {
        /// <summary>
        /// Every message created here is recorded in m_oVecAllObj; m_oVecFreeObj holds the ones
        /// available for handing out.
        /// </summary>
        private CVariableCircularQueue<Message> m_oVecAllObj;
        private CVariableCircularQueue<Message> m_oVecFreeObj;

        private Message m_oMessageTemplate;
        //注册消息模板
        //子类可以自选实现直接把模板生成Message对象挂入消息工厂中，这样就不需要CreateMessage函数了
        public bool RegisterTemplate(Message oMsg)
        {
            // Stores a new instance from oMsg.Create(), which is null unless the message overrides
            // _Create.
            m_oMessageTemplate = oMsg.Create();
            return true;
        }
        public T CreateMessage<T>() where T : Message, new()
        {
            _InitData();

            if (m_oVecFreeObj.Size() == 0)
            {
                Message pObj = new T();
                if (pObj == null)
                {
                    return null;
                }

                //默认生成的对象，如果没能缓存则在用完手动销毁
                pObj.NeedCached = true;

                // The new object goes into both queues and is popped from the free one just below,
                // so only the all-objects queue keeps it.
                m_oVecAllObj.Push(pObj);
                m_oVecFreeObj.Push(pObj);
            }

            //如果没有找到，则返回
            {
                Message pRet = m_oVecFreeObj.Front;
                m_oVecFreeObj.Pop();
                return pRet as T;
            }
        }

        public void Release(Message pObj)
        {
            _InitData();

            if (pObj == null)
            {
                return;
            }

            // The message's own Release runs before requeueing. Nothing checks for duplicates, so
            // releasing the same object twice queues it twice.
            pObj.Release();

            m_oVecFreeObj.Push(pObj);
        }

        public void Clear()
        {
            m_oVecAllObj = null;
            m_oVecFreeObj = null;
        }

        private void _InitData()
        {
             if (m_oVecAllObj == null || m_oVecFreeObj == null)
             {
                 m_oVecAllObj = new CVariableCircularQueue<Message>(1, int.MaxValue);
                 m_oVecFreeObj = new CVariableCircularQueue<Message>(1, int.MaxValue);
             }

        }
    }
}
