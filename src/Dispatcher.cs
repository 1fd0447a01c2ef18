/*
 * Routes messages to handlers registered per numeric message type, using the type as an index into
 * three arrays sized once at construction. SendMessage dispatches a message at once, while
 * PostMessage queues it for Update, which drains the queue using the same dispatch steps. While a
 * type is being dispatched, its number sits on the updating stack, so AddHandler and
 * RemoveHandler calls for that type are parked in pending sets and applied after the handler loop.
 * After dispatch, a message marked NeedCached is handed to the cache manager kept for its concrete
 * class.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using OBBENOR.common;
using System.Linq;

namespace OBBENOR
{
    public class Dispatcher
    {
        /// <summary>
        /// Indexed by message type; each list holds its handlers in call order.
        /// </summary>
        private List<Action<Message>>[] handlers;
        /// <summary>
        /// Pending removals and additions per type, filled only while that type is being dispatched
        /// and emptied right after its handler loop.
        /// </summary>
        private HashSet<Action<Message>>[] handlersToRemoved;
        private HashSet<Action<Message>>[] handlersToAdded;
        /// <summary>
        /// Invoked once per handler call rather than once per message, so a message with three live
        /// handlers raises it three times.
        /// </summary>
        public Event<Message> OnTriggered;

        public bool Enable { get { return m_bEnable; } set { m_bEnable = value; } }
        private bool m_bEnable = true;

        public T CreateMessage<T>() where T : Message, new()
        {
            // Cache managers are created lazily, one per concrete message class, so the first
            // CreateMessage of a class also sets up its cache.
            if (false == m_oMessageCacheMgr.ContainsKey(typeof(T)))
            {
                m_oMessageCacheMgr.Add(typeof(T), new CMessageCacheMgr());
            }
            return m_oMessageCacheMgr[typeof(T)].CreateMessage<T>();
        }

        public bool RegisterTemplate(Message oMsg)
        {
            // Keyed by the object's runtime type, so this is the same manager CreateMessage<T>
            // uses when T is exactly that class.
            if (false == m_oMessageCacheMgr.ContainsKey(oMsg.GetType()))
            {
                m_oMessageCacheMgr.Add(oMsg.GetType(), new CMessageCacheMgr());
            }
            return true == m_oMessageCacheMgr[oMsg.GetType()].RegisterTemplate(oMsg);
        }
        private Dictionary<Type,CMessageCacheMgr> m_oMessageCacheMgr = new Dictionary<Type, CMessageCacheMgr>();
        private CVariableCircularQueue<Message> msgs = new CVariableCircularQueue<Message>(1, 2147483647);
        /// <summary>
        /// Types currently being dispatched; it grows when a handler calls SendMessage from inside
        /// another dispatch.
        /// </summary>
        private Stack<UInt32> updating = new Stack<UInt32>();

        public Dispatcher(Int16 wMessageTypeCount)
        {
            // wMessageTypeCount fixes the valid types to 0..count-1; AddHandler, RemoveHandler and
            // InsertHandler silently ignore anything at or above it.
            handlers = new List<Action<Message>>[wMessageTypeCount];
            handlersToRemoved = new HashSet<Action<Message>>[wMessageTypeCount];
            handlersToAdded = new HashSet<Action<Message>>[wMessageTypeCount];
            msgs.Init(500,1000000);
            for (int i = 0; i < handlers.Length; ++i)
            {
                handlers[i] = new List<Action<Message>>();
                handlersToRemoved[i] = new HashSet<Action<Message>>();
                handlersToAdded[i] = new HashSet<Action<Message>>();
            }
        }

        public void PostMessage(Message msg)
        {
            msgs.Push(msg);
        }

        public void SendMessage(Message msg)
        {
            // Marks this type as in dispatch, so handler changes for it made by the running
            // handlers are deferred instead of altering the list being walked.
            updating.Push(msg.Type);
            
            for (int i = 0; i < handlers[msg.Type].Count; ++i)
            {
                Action<Message> handle = handlers[msg.Type][i];
                // A handler removed earlier in this same dispatch is skipped even though it is
                // still in the list.
                if (!handlersToRemoved[msg.Type].Contains(handle))
                {
                    handle.Invoke(msg);
                    if (OnTriggered != null)
                    {
                        OnTriggered(msg);
                    }
                }
            }

            // Popped before the pending changes are applied, so the stack again holds only the
            // outer dispatches; after a handler's ClearMessage it is already empty.
            updating.TryPop(out _);

            //Remove
            foreach (var handle in handlersToRemoved[msg.Type])
            {
                handlers[msg.Type].Remove(handle);
            }
            handlersToRemoved[msg.Type].Clear();

            //Add
            foreach (var handle in handlersToAdded[msg.Type])
            {
                handlers[msg.Type].Add(handle);
            }
            handlersToAdded[msg.Type].Clear();

            // Only messages whose class has a cache manager, created through CreateMessage or
            // RegisterTemplate, are released; other messages are left alone.
            if(msg.NeedCached)
            {
                Type eMsgType = msg.GetType();
                CMessageCacheMgr oMessageCache;
                if (m_oMessageCacheMgr.TryGetValue(eMsgType, out oMessageCache))
                {
                    oMessageCache.Release(msg);
                }
            }
        }

        public void AddHandler(UInt32 type, Action<Message> handler)
        {
            if (type >= handlers.Length)
                return;

            // The change applies immediately unless this type is being dispatched, even under
            // another type's dispatch, and the same handler is not added twice.
            if (!updating.Contains(type))
            {
                if (!handlers[type].Contains(handler))
                {
                    handlers[type].Add(handler);
                }
            }
            else
            {
                // Deferred, so it is appended to the end of the list after the current loop and is
                // not called for the message now being dispatched.
                handlersToAdded[type].Add(handler);
            }
        }

        public void RemoveHandler(UInt32 type, Action<Message> handler)
        {
            if (type >= handlers.Length)
                return;
            if (!updating.Contains(type))
            {
                handlers[type].Remove(handler);
            }
            else
            {
                // Deferred removal: the handler stays in the list until the loop ends but is
                // skipped for the rest of this dispatch.
                handlersToRemoved[type].Add(handler);
            }
        }

        public bool IsExistHandler(UInt32 type)
        {
            if (handlers != null && handlers.Count() > 0)
            {
                if (handlers[type].Count > 0)
                    return true;
                else
                    return false;
            }
            else
                return false;
        }

        public void ClearMessage()
        {
            foreach(var v in m_oMessageCacheMgr)
            {
                v.Value.Clear();
            }
            // Replacing the queue discards every posted message that Update has not yet reached.
            msgs = new CVariableCircularQueue<Message>(1, 2147483647);
            msgs.Init(500, 1000000);
            updating.Clear();
        }


        /// <summary>
        /// 插入Handle
        /// </summary>
        public void InsertHandler(UInt32 type, Action<Message> handler, Int32 index)
        {
            if (type >= handlers.Length)
                return;

            if (!updating.Contains(type))
            {
                if (!handlers[type].Contains(handler))
                {
                    // List.Insert throws ArgumentOutOfRangeException when index is negative or
                    // greater than the current handler count.
                    handlers[type].Insert(index, handler);
                }
            }
            else
            {
                // 分发消息过程中不提供插入
                CLogProcessor.Instance().LOG_CRI("Cannot insert handler while updating, type {0}", type);
            }
        }

        public void Update()
        {
            if (false == m_bEnable)
            {
                return;
            }
            // Only messages queued before this call are processed; with 3 queued, if a handler
            // posts 2 more, 3 are handled now and 2 wait for the next Update.
            int nMessageCount = msgs.Size();
            int nProcessedMessage = 0;
            while (nProcessedMessage < nMessageCount && false == msgs.Empty())
            {
                // Rechecked for every message, so a handler that sets Enable to false stops the
                // drain and leaves the rest queued.
                if (false == m_bEnable)
                {
                    break;
                }
                Message msg = msgs.Front;
                msgs.Pop();
                ++nProcessedMessage;

                // These are the same dispatch steps as in SendMessage, so a change to either must
                // be made in both.
                updating.Push(msg.Type);

                for (int i = 0; i < handlers[msg.Type].Count; ++i)
                {
                    Action<Message> handle = handlers[msg.Type][i];
                    if (!handlersToRemoved[msg.Type].Contains(handle))
                    {
                        handle.Invoke(msg);
                        if (OnTriggered != null)
                        {
                            OnTriggered(msg);
                        }
                    }
                }

                updating.TryPop(out _);

                //Remove
                foreach (var handle in handlersToRemoved[msg.Type])
                {
                    handlers[msg.Type].Remove(handle);
                }
                handlersToRemoved[msg.Type].Clear();

                //Add
                foreach (var handle in handlersToAdded[msg.Type])
                {
                    handlers[msg.Type].Add(handle);
                }
                handlersToAdded[msg.Type].Clear();

                if (msg.NeedCached)
                {
                    Type eMsgType = msg.GetType();
                    CMessageCacheMgr oMessageCache;
                    if (m_oMessageCacheMgr.TryGetValue(eMsgType, out oMessageCache))
                    {
                        oMessageCache.Release(msg);
                    }
                }
            }
        }
    }

}
