/*
 * Manages network links keyed by numeric IDs and turns their connect, receive and close
 * notifications into queued events that are handled on the thread calling ProcessMessage. Each
 * linker is given this processor as its ITcpCallBack, so its OnConnect, OnRecv and OnClose calls
 * enqueue pooled CTcpEvent objects under a lock. ProcessMessage must be called regularly: it
 * closes UDP sockets that have waited long enough, lets every linker run ProcessMsg, then drains
 * queued events to the callback passed to Init. Init must precede Connect, and Close either
 * removes a link at once or, while send data remains, arms a repeating close timer.
 */
namespace OBBENOR
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;

    public class CTcpProcessor : ITcpProcessor, ITcpCallBack
    {
        /// <summary>
        /// Static, so one value applies to every processor in the process; 0x64000 is 409600.
        /// </summary>
        public static int SOCKET_SEND_BUF_SIZE = 0x64000;
        public static int SOCKET_RECV_BUF_SIZE = 0x64000;
        /// <summary>
        /// Read by Connect for each new link: with m_bUseTcpMode false a CPollUdpLinker is made
        /// whatever m_bUsePollMode says, otherwise m_bUsePollMode picks CPollTcpLinker over
        /// CAsyncTcpLinker. Changes affect only links created afterwards.
        /// </summary>
        public static bool m_bUsePollMode = true;
        public static bool m_bUseTcpMode = true;
        public CTcpProcessor()
        {
        }

        /// <summary>
        /// Returns the new link's ID, or 0 when the processor is not initialised or the linker's
        /// Init fails; dwMsecTimerOut is passed straight to the linker.
        /// </summary>
        public uint Connect(IPAddress dwRemoteIP, ushort wRemotePort, uint dwMsecTimerOut)
        {
            if (!this.m_bInit)
            {
                return 0;
            }
            CTcpLinker item = null;
            if (m_bUseTcpMode)
            {
                if (m_bUsePollMode)
                {
                    item = new CPollTcpLinker();
                }
                else
                {
                    item = new CAsyncTcpLinker();
                }
            }
            else
            {
                item = new CPollUdpLinker();
            }
            // Incremented before use, so after Init the first link gets ID 1 and 0 stays free to
            // signal failure.
            this.m_dwCurMaxTcpLinkID++;
            // Added to both collections before the linker's Init runs; if that Init fails, 0 is
            // returned and the entries are left in place.
            this.m_oDicTcpLinker.Add(this.m_dwCurMaxTcpLinkID, item);
            this.m_oListTcpLinker.Add(item);
            if (!item.Init(this, this.m_dwCurMaxTcpLinkID, dwRemoteIP, wRemotePort, dwMsecTimerOut))
            {
                return 0;
            }
            return this.m_dwCurMaxTcpLinkID;
        }

        /// <summary>
        /// True only while the ID is registered; a deferred Close keeps the link registered.
        /// </summary>
        public bool HasLink(uint dwTcpLinkID)
        {
            CTcpLinker linker = this._GetTcpLinker(dwTcpLinkID);
            if (linker == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Calls UnInit first, so re-initialising shuts down existing linkers and restarts IDs from
        /// 1. The timer manager is only stored, not initialised here. Always returns true.
        /// </summary>
        public bool Init(ITcpCallBack pTcpCallBack, CTimerMgr pTimerMgr)
        {
            this.UnInit();
            this.m_oTcpEventCacheMgr.Init(true);
            this.m_oRecvTcpEventCacheMgr.Init(true);
            this.m_pTcpCallBack = pTcpCallBack;
            this.m_oTcpEventQueue = new Queue<CTcpEvent>();
            this.m_pTcpEventLock = new CThreadLock();
            this.m_oDicTcpLinker = new Dictionary<uint, CTcpLinker>();
            this.m_oListTcpLinker = new List<CTcpLinker>();
            this.m_oTimerMgr = pTimerMgr;
            this.m_dwCurMaxTcpLinkID = 0;
            this.m_bInit = true;
            return true;
        }

        public CTimerMgr GetTimerMgr()
        {
            return this.m_oTimerMgr;
        }

        /// <summary>
        /// Linker-facing callback: the link is not closed here but queued for ProcessMessage. When
        /// UnInit has cleared the lock, nothing is queued.
        /// </summary>
        public void OnClose(uint dwTcpLinkID)
        {
            CTcpEvent obj = this.m_oTcpEventCacheMgr.GetObj();
            obj.m_eTcpEventType = ETcpEventType.ETET_CLOSE_LINK;
            obj.m_dwTcpLinkID = dwTcpLinkID;
            if (this.m_pTcpEventLock != null)
            {
                this.m_pTcpEventLock.Lock();
                this.m_oTcpEventQueue.Enqueue(obj);
                this.m_pTcpEventLock.UnLock();
            }
        }

        /// <summary>
        /// Queued so ProcessMessage can kill the link's connect timer and forward OnConnect on its
        /// own thread.
        /// </summary>
        public void OnConnect(uint dwTcpLinkID)
        {
            CTcpEvent obj = this.m_oTcpEventCacheMgr.GetObj();
            obj.m_eTcpEventType = ETcpEventType.ETET_CONNECT;
            obj.m_dwTcpLinkID = dwTcpLinkID;
            this.m_pTcpEventLock.Lock();
            this.m_oTcpEventQueue.Enqueue(obj);
            this.m_pTcpEventLock.UnLock();
        }

        /// <summary>
        /// Same as the offset overload with offset 0.
        /// </summary>
        public void OnRecv(uint dwTcpLinkID, byte[] pData, int nLen)
        {
            this.OnRecv(dwTcpLinkID, pData, 0, nLen);
        }

        /// <summary>
        /// Copies nLen bytes starting at pData[nOffset] into a pooled receive event, so the queued
        /// event does not refer to pData. The event's buffer is replaced only when nLen exceeds its
        /// capacity. Example: a reused event with a 4096-byte buffer receiving 100 bytes keeps that
        /// buffer with m_dwRecvUsed 100; receiving 5000 bytes allocates a new 5000-byte buffer.
        /// </summary>
        public void OnRecv(uint dwTcpLinkID, byte[] pData, int nOffset, int nLen)
        {
            CTcpEvent obj = this.m_oRecvTcpEventCacheMgr.GetObj();
            obj.m_eTcpEventType = ETcpEventType.ETET_RECV;
            obj.m_dwTcpLinkID = dwTcpLinkID;
            if (nLen > obj.m_dwRecvSize)
            {
                obj.m_RecvBuf = new byte[nLen];
                obj.m_dwRecvSize = (uint) nLen;
            }
            obj.m_dwRecvUsed = (uint) nLen;
            Array.Copy(pData, nOffset, obj.m_RecvBuf, 0, nLen);
            this.m_pTcpEventLock.Lock();
            this.m_oTcpEventQueue.Enqueue(obj);
            this.m_pTcpEventLock.UnLock();
        }

        /// <summary>
        /// Returns how many events were dispatched; dwCount caps that number, and 0 means drain the
        /// whole queue.
        /// </summary>
        public uint ProcessMessage(uint dwCount)
        {
            uint num;
            // Keys are Environment.TickCount values, so a socket is closed once more than
            // m_nCloseWaitTime ticks have passed since its key. Keys are collected and removed
            // after the foreach because removing during enumeration would invalidate the
            // enumerator.
            if (Enumerable.Count<KeyValuePair<int, Socket>>(CPollUdpLinker.sm_oMapWaitCloseSocket) > 0)
            {
                int tickCount = Environment.TickCount;
                List<int> list = new List<int>();
                foreach (KeyValuePair<int, Socket> pair in CPollUdpLinker.sm_oMapWaitCloseSocket)
                {
                    if ((tickCount - pair.Key) > CPollUdpLinker.m_nCloseWaitTime)
                    {
                        list.Add(pair.Key);
                        pair.Value.Close();
                    }
                }
                for (int i = 0; i < list.Count; i++)
                {
                    CPollUdpLinker.sm_oMapWaitCloseSocket.Remove(list[i]);
                }
            }
            // Each linker gets a ProcessMsg call before dispatch, so any events it enqueues during
            // that call can be handled in this same pass.
            for (num = 0; num < this.m_oListTcpLinker.Count; num++)
            {
                this.m_oListTcpLinker[(int) num].ProcessMsg();
            }
            num = 0;
            // The lock covers only the Dequeue, so callback code runs without holding it and may
            // itself cause new events to be queued.
            while ((dwCount == 0 || num < dwCount) && (this.m_oTcpEventQueue.Count > 0))
            {
                this.m_pTcpEventLock.Lock();
                CTcpEvent obj2 = this.m_oTcpEventQueue.Dequeue();
                this.m_pTcpEventLock.UnLock();
                num++;
                ETcpEventType mEventType = obj2.m_eTcpEventType;
                switch (mEventType)
                {
                    case ETcpEventType.ETET_CONNECT:
                    {
                        // The link may already be gone by now; then only the callback is told.
                        CTcpLinker linker = this._GetTcpLinker(obj2.m_dwTcpLinkID);
                        if (linker != null)
                        {
                            this.m_oTimerMgr.KillTimer(linker.ConnectTimer);
                            linker.ConnectTimer = null;
                        }
                        if (this.m_pTcpCallBack != null)
                        {
                            this.m_pTcpCallBack.OnConnect(obj2.m_dwTcpLinkID);
                        }
                        break;
                    }
                    case ETcpEventType.ETET_CLOSE_LINK:
                        // Forced, so pending send data does not delay removal before the callback
                        // hears of the close.
                        this.Close(obj2.m_dwTcpLinkID, true);
                        if (this.m_pTcpCallBack != null)
                        {
                            this.m_pTcpCallBack.OnClose(obj2.m_dwTcpLinkID);
                        }
                        break;

                    case ETcpEventType.ETET_RECV:
                        if (this.m_pTcpCallBack != null)
                        {
                            // The callback gets the pooled buffer itself, valid for m_dwRecvUsed
                            // bytes; its contents may be overwritten once the event is reused.
                            this.m_pTcpCallBack.OnRecv(obj2.m_dwTcpLinkID, obj2.m_RecvBuf, (int) obj2.m_dwRecvUsed);
                        }
                        break;
                }
                // Each event returns to the pool it came from, so receive events keep their grown
                // buffers for later receives.
                if (obj2.m_eTcpEventType != ETcpEventType.ETET_RECV)
                {
                    this.m_oTcpEventCacheMgr.Release(obj2);
                    continue;
                }
                this.m_oRecvTcpEventCacheMgr.Release(obj2);
            }
            return num;
        }

        /// <summary>
        /// Returns false for an unknown ID, otherwise the linker's own result; a link whose close
        /// is deferred is still found.
        /// </summary>
        public bool Send(uint dwTcpLinkID, byte[] pData, int nLen)
        {
            CTcpLinker linker = this._GetTcpLinker(dwTcpLinkID);
            if (linker == null)
            {
                return false;
            }
            return linker.Send(pData, nLen);
        }

        /// <summary>
        /// Closes at once when bForce is set or nothing remains to send: the linker is UnInit'ed
        /// and removed from both collections, without calling the callback. Otherwise a
        /// CCloseTcpLinkTimer for this processor and ID is armed once per linker, every 1000 ms
        /// (0x3e8) with count uint.MaxValue, which CTimerMgr treats as unlimited. Returns true in
        /// both cases; an unknown ID calls the callback's OnClose and returns false.
        /// </summary>
        public bool Close(uint dwTcpLinkID, bool bForce = false)
        {
            CTcpLinker linker = this._GetTcpLinker(dwTcpLinkID);
            if (linker == null)
            {
                this.m_pTcpCallBack.OnClose(dwTcpLinkID);
                return false;
            }
            if (bForce || (linker.SendBufRemain() == 0))
            {
                linker.UnInit();
                this.m_oDicTcpLinker.Remove(dwTcpLinkID);
                // The list mirrors the dictionary for ProcessMessage's indexed loop, so the linker
                // must leave it too.
                for (int i = 0; i < this.m_oListTcpLinker.Count; i++)
                {
                    if (this.m_oListTcpLinker[i] == linker)
                    {
                        this.m_oListTcpLinker.RemoveAt(i);
                    }
                }
                linker = null;
            }
            else if (linker.m_pCloseTcpLinkTimer == null)
            {
                linker.m_pCloseTcpLinkTimer = new CCloseTcpLinkTimer();
                linker.m_pCloseTcpLinkTimer.m_pTcpProcessor = this;
                linker.m_pCloseTcpLinkTimer.m_dwTcpLinkID = dwTcpLinkID;
                this.m_oTimerMgr.SetTimer(linker.m_pCloseTcpLinkTimer, "CloseTcpLinkTimer", 0x3e8, uint.MaxValue, 0);
            }
            return true;
        }

        /// <summary>
        /// Shuts down every registered linker and drops all collections, the lock, the callback and
        /// the timer manager; Connect then returns 0 until Init runs again. Queued events are
        /// discarded with the queue, not returned to their pools.
        /// </summary>
        public void UnInit()
        {
            if (this.m_oDicTcpLinker != null)
            {
                foreach (KeyValuePair<uint, CTcpLinker> pair in this.m_oDicTcpLinker)
                {
                    pair.Value.UnInit();
                }
            }
            this.m_pTcpCallBack = null;
            this.m_oTcpEventQueue = null;
            this.m_pTcpEventLock = null;
            this.m_oDicTcpLinker = null;
            this.m_oListTcpLinker = null;
            this.m_oTimerMgr = null;
            this.m_dwCurMaxTcpLinkID = 0;
            this.m_bInit = false;
        }

        /// <summary>
        /// Needs Init to have run, since the dictionary is null before it and after UnInit. Unknown
        /// IDs give null.
        /// </summary>
        private CTcpLinker _GetTcpLinker(uint dwTcpLinkID)
        {
            CTcpLinker linker = null;
            if (!this.m_oDicTcpLinker.TryGetValue(dwTcpLinkID, out linker))
            {
                return null;
            }
            return linker;
        }

        private bool m_bInit;
        /// <summary>
        /// Last ID handed out; IDs are not reused until Init or UnInit resets this to 0.
        /// </summary>
        private uint m_dwCurMaxTcpLinkID;
        /// <summary>
        /// Receive events have their own pool so their grown buffers are reused only for receives,
        /// apart from connect and close events.
        /// </summary>
        private CCacheObjMgr<CTcpEvent> m_oRecvTcpEventCacheMgr = new CCacheObjMgr<CTcpEvent>();
        private CCacheObjMgr<CTcpEvent> m_oTcpEventCacheMgr = new CCacheObjMgr<CTcpEvent>();
        private Dictionary<uint, CTcpLinker> m_oDicTcpLinker;
        private List<CTcpLinker> m_oListTcpLinker;
        /// <summary>
        /// Filled by the linker callbacks, drained by ProcessMessage; accessed under
        /// m_pTcpEventLock.
        /// </summary>
        private Queue<CTcpEvent> m_oTcpEventQueue;
        private CTimerMgr m_oTimerMgr;
        private CThreadLock m_pTcpEventLock;
        /// <summary>
        /// Outer receiver of dispatched events; linkers report to this processor, never to it
        /// directly.
        /// </summary>
        private ITcpCallBack m_pTcpCallBack;
    }
}
