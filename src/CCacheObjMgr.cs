/*
 * Keeps released objects for reuse: GetObj hands out a kept one, or a new one when none is left,
 * and Release takes one back. Objects are not reset here; their users initialise them. With
 * bLock set, GetObj and Release may be called from several threads.
 */
using System.Collections.Generic;

namespace OBBENOR
{
    public class CCacheObjMgr<T> where T : class, new()
    {
        private Stack<T> m_oStackFreeObj = new Stack<T>();
        private bool m_bLock = false;

        public bool Init(bool bLock)
        {
            m_bLock = bLock;
            m_oStackFreeObj.Clear();
            return true;
        }

        public void UnInit()
        {
            m_oStackFreeObj.Clear();
        }

        public T GetObj()
        {
            if (m_bLock)
            {
                lock (m_oStackFreeObj)
                {
                    return _GetObj();
                }
            }
            return _GetObj();
        }

        public void Release<U>(U pObj) where U : T
        {
            if (pObj == null)
            {
                return;
            }
            if (m_bLock)
            {
                lock (m_oStackFreeObj)
                {
                    m_oStackFreeObj.Push(pObj);
                }
                return;
            }
            m_oStackFreeObj.Push(pObj);
        }

        private T _GetObj()
        {
            if (m_oStackFreeObj.Count > 0)
            {
                return m_oStackFreeObj.Pop();
            }
            return new T();
        }
    }

    /// <summary>
    /// Hands out objects for one pass (an A* search) and takes them all back at once with Clear.
    /// </summary>
    public class CQuickCacheObjMgr<T> where T : class, new()
    {
        private List<T> m_oVecObj = new List<T>();
        private int m_nUsedCount = 0;

        public T GetObj()
        {
            if (m_nUsedCount == m_oVecObj.Count)
            {
                m_oVecObj.Add(new T());
            }
            return m_oVecObj[m_nUsedCount++];
        }

        public void Clear()
        {
            m_nUsedCount = 0;
        }
    }
}
