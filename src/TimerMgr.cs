/*
 * Schedules callback objects on a two-level timing wheel driven by the millisecond times passed to
 * Update. Timers due within the current minute sit in one of 60000 per-millisecond slots; later
 * ones sit in 4320 per-minute buckets with a millisecond offset. Every slot and bucket holds a
 * doubly linked list threaded through each timer's CTimerStub, whose head's m_poPrev points at the
 * tail. Update steps one slot per elapsed millisecond, fires and reschedules due timers, and at
 * each minute rollover moves the front bucket's timers into slots. Init must run before SetTimer.
 */
namespace OBBENOR
{
    using System.Text;

    /// <summary>
    /// Scheduling state of one timer: list links, the slot or bucket holding it, and its counts;
    /// 0xffff in both position fields means unscheduled.
    /// </summary>
    internal class CTimerStub
    {
        /// <summary>
        /// Count given to SetTimer; m_dwRemainCount counts down from it, and uint.MaxValue means
        /// unlimited.
        /// </summary>
        public uint m_dwCount;
        public uint m_dwIntervalMsec;
        /// <summary>
        /// For a timer in a minute bucket, the millisecond within that minute at which it moves to
        /// a slot; 0 in the millisecond array.
        /// </summary>
        public uint m_dwMsecOffset;
        public uint m_dwRemainCount;
        public uint m_dwTriggerCount;
        /// <summary>
        /// Holds the circular queue's position from Index2Pos, turned back into an index with
        /// Pos2Index, since indexes count from a front that Update pops each minute.
        /// </summary>
        public ushort m_wMinuteQueuePos;
        public ushort m_wMsecArrayPos;
        /// <summary>
        /// m_poNext is null at a list's tail, and the head's m_poPrev points at the tail, giving
        /// constant-time append.
        /// </summary>
        public CTimer m_poNext;
        public CTimer m_poPrev;
        public string m_strName;

        public CTimerStub()
        {
            this.m_dwIntervalMsec = 0;
            this.m_dwMsecOffset = 0;
            this.m_dwCount = 0;
            this.m_dwRemainCount = 0;
            this.m_dwTriggerCount = 0;
            this.m_poNext = null;
            this.m_poPrev = null;
            this.m_wMsecArrayPos = 0xffff;
            this.m_wMinuteQueuePos = 0xffff;
        }

        /// <summary>
        /// Scheduled when either position is set; _EraseTimer and Reset clear both.
        /// </summary>
        public bool HasWait()
        {
            if ((this.m_wMsecArrayPos == 0xffff) && (this.m_wMinuteQueuePos == 0xffff))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Clears links and positions without unlinking, so a scheduled timer must be erased first,
        /// as SetTimer does.
        /// </summary>
        public void Reset(string strName, uint dwIntervalMsec, uint dwCount)
        {
            this.m_strName = strName;
            this.m_dwIntervalMsec = dwIntervalMsec;
            this.m_dwCount = dwCount;
            this.m_dwRemainCount = dwCount;
            this.m_dwTriggerCount = 0;
            this.m_poNext = null;
            this.m_poPrev = null;
            this.m_wMsecArrayPos = 0xffff;
            this.m_wMinuteQueuePos = 0xffff;
            this.m_dwMsecOffset = 0;
        }
    }

    /// <summary>
    /// Subclasses implement OnTimer; each instance owns one stub, so it can be scheduled in only
    /// one place at a time.
    /// </summary>
    public abstract class CTimer
    {
        internal CTimerStub m_pTimerStub;

        public CTimer()
        {
            this.m_pTimerStub = new CTimerStub();
        }

        /// <summary>
        /// uint.MaxValue means the timer repeats without limit.
        /// </summary>
        public uint GetRemainCount()
        {
            return this.m_pTimerStub.m_dwRemainCount;
        }

        public uint GetTriggerCount()
        {
            return this.m_pTimerStub.m_dwTriggerCount;
        }

        public bool HasWait()
        {
            return this.m_pTimerStub.HasWait();
        }

        public abstract void OnTimer();
    }

    public class CTimerMgr
    {
        /// <summary>
        /// One list head per millisecond of the current minute (0xea60 is 60000), indexed by the
        /// position at which the timer fires.
        /// </summary>
        private CTimer[] m_aMsecTimer = new CTimer[0xea60];
        /// <summary>
        /// LEGAL_MAX_TIMER_INTERVAL is one below MAX_TIMER_INTERVAL, which equals 4320 minutes of
        /// 60000 ms; SetTimer rejects longer intervals.
        /// </summary>
        private const ulong LEGAL_MAX_TIMER_INTERVAL = 0xf7313ffL;
        private const uint MAX_MSEC_TIMER_ARRAY_COUNT = 0xea60;
        private const ulong MAX_TIMER_INTERVAL = 0xf731400L;
        /// <summary>
        /// Milliseconds elapsed in the current minute; insert positions are counted from the start
        /// of this minute.
        /// </summary>
        private uint m_dwMsecTimerStartPos;
        /// <summary>
        /// Time of the last Update or Init, in the units of Update's argument.
        /// </summary>
        private ulong m_qwLastUpdateTime;
        /// <summary>
        /// Next timer of the slot being fired; _EraseTimer advances it when that timer is removed,
        /// so OnTimer may kill or re-arm other timers in the same slot.
        /// </summary>
        private CTimer m_pNextTimer;
        /// <summary>
        /// One bucket per future minute; index 0 is the minute after the current one.
        /// </summary>
        private CCircularQueue<CTimer> m_oQueMinuteTimer = new CCircularQueue<CTimer>();

        public CTimerMgr()
        {
            this.m_dwMsecTimerStartPos = 0;
            this.m_qwLastUpdateTime = 0;
            this.m_pNextTimer = null;
        }

        /// <summary>
        /// Unlinks a scheduled timer in constant time and marks it unscheduled; callers check
        /// HasWait first. Removing the head promotes the next timer and hands it the tail pointer;
        /// removing the tail updates the head's m_poPrev.
        /// </summary>
        private bool _EraseTimer(CTimer pTimer)
        {
            if (pTimer == this.m_pNextTimer)
            {
                this.m_pNextTimer = pTimer.m_pTimerStub.m_poNext;
            }
            if (0xffff != pTimer.m_pTimerStub.m_wMsecArrayPos)
            {
                if (this.m_aMsecTimer[pTimer.m_pTimerStub.m_wMsecArrayPos] == pTimer)
                {
                    this.m_aMsecTimer[pTimer.m_pTimerStub.m_wMsecArrayPos] = pTimer.m_pTimerStub.m_poNext;
                    if (this.m_aMsecTimer[pTimer.m_pTimerStub.m_wMsecArrayPos] != null)
                    {
                        this.m_aMsecTimer[pTimer.m_pTimerStub.m_wMsecArrayPos].m_pTimerStub.m_poPrev = pTimer.m_pTimerStub.m_poPrev;
                    }
                }
                else
                {
                    CTimer timer = pTimer.m_pTimerStub.m_poPrev;
                    CTimer timer2 = pTimer.m_pTimerStub.m_poNext;
                    timer.m_pTimerStub.m_poNext = timer2;
                    if (timer2 != null)
                    {
                        timer2.m_pTimerStub.m_poPrev = timer;
                    }
                    else
                    {
                        this.m_aMsecTimer[pTimer.m_pTimerStub.m_wMsecArrayPos].m_pTimerStub.m_poPrev = timer;
                    }
                }
            }
            else
            {
                int index = this.m_oQueMinuteTimer.Pos2Index(pTimer.m_pTimerStub.m_wMinuteQueuePos);
                if (this.m_oQueMinuteTimer[index] == pTimer)
                {
                    this.m_oQueMinuteTimer[index] = pTimer.m_pTimerStub.m_poNext;
                    if (this.m_oQueMinuteTimer[index] != null)
                    {
                        this.m_oQueMinuteTimer[index].m_pTimerStub.m_poPrev = pTimer.m_pTimerStub.m_poPrev;
                    }
                }
                else
                {
                    CTimer timer3 = pTimer.m_pTimerStub.m_poPrev;
                    CTimer timer4 = pTimer.m_pTimerStub.m_poNext;
                    timer3.m_pTimerStub.m_poNext = timer4;
                    if (timer4 != null)
                    {
                        timer4.m_pTimerStub.m_poPrev = timer3;
                    }
                    else
                    {
                        this.m_oQueMinuteTimer[index].m_pTimerStub.m_poPrev = timer3;
                    }
                }
            }
            pTimer.m_pTimerStub.m_poPrev = null;
            pTimer.m_pTimerStub.m_poNext = null;
            pTimer.m_pTimerStub.m_wMsecArrayPos = 0xffff;
            pTimer.m_pTimerStub.m_wMinuteQueuePos = 0xffff;
            return true;
        }

        /// <summary>
        /// dwIntervalMsec is a position counted from the start of the current minute, not a delay.
        /// Below 60000 it names a slot; otherwise bucket (pos - 60000) / 60000 with the remainder
        /// as offset. Example: 61000 goes to bucket 0, offset 1000; 125000 goes to bucket 1, offset
        /// 5000. The timer is appended at the list tail.
        /// </summary>
        private bool _InsertTimer(CTimer pTimer, uint dwIntervalMsec)
        {
            if (dwIntervalMsec < 0xea60L)
            {
                pTimer.m_pTimerStub.m_wMsecArrayPos = (ushort) dwIntervalMsec;
                pTimer.m_pTimerStub.m_dwMsecOffset = 0;
                if (this.m_aMsecTimer[dwIntervalMsec] == null)
                {
                    this.m_aMsecTimer[dwIntervalMsec] = pTimer;
                    pTimer.m_pTimerStub.m_poPrev = pTimer;
                    pTimer.m_pTimerStub.m_poNext = null;
                }
                else
                {
                    CTimer timer = this.m_aMsecTimer[dwIntervalMsec].m_pTimerStub.m_poPrev;
                    this.m_aMsecTimer[dwIntervalMsec].m_pTimerStub.m_poPrev = pTimer;
                    pTimer.m_pTimerStub.m_poPrev = timer;
                    pTimer.m_pTimerStub.m_poNext = null;
                    timer.m_pTimerStub.m_poNext = pTimer;
                }
            }
            else
            {
                int index = (int) ((dwIntervalMsec - 0xea60) / 0xea60);
                pTimer.m_pTimerStub.m_wMinuteQueuePos = (ushort) this.m_oQueMinuteTimer.Index2Pos(index);
                pTimer.m_pTimerStub.m_dwMsecOffset = (dwIntervalMsec - 0xea60) % 0xea60;
                if (this.m_oQueMinuteTimer[index] == null)
                {
                    this.m_oQueMinuteTimer[index] = pTimer;
                    pTimer.m_pTimerStub.m_poPrev = pTimer;
                    pTimer.m_pTimerStub.m_poNext = null;
                }
                else
                {
                    CTimer timer2 = this.m_oQueMinuteTimer[index].m_pTimerStub.m_poPrev;
                    this.m_oQueMinuteTimer[index].m_pTimerStub.m_poPrev = pTimer;
                    pTimer.m_pTimerStub.m_poPrev = timer2;
                    pTimer.m_pTimerStub.m_poNext = null;
                    timer2.m_pTimerStub.m_poNext = pTimer;
                }
            }
            return true;
        }

        /// <summary>
        /// Milliseconds until the timer fires, or uint.MaxValue for null or unscheduled. Example
        /// with start position 100: slot 600 gives 500; bucket 1 with offset 5000 gives 59900 +
        /// 60000 + 5000 = 124900. At rollover Update calls this with the start position at 60000,
        /// so a front-bucket timer gets exactly its offset.
        /// </summary>
        public uint GetNextTriggerTime(CTimer pTimer)
        {
            if (pTimer == null)
            {
                return uint.MaxValue;
            }
            if (!pTimer.m_pTimerStub.HasWait())
            {
                return uint.MaxValue;
            }
            if (pTimer.m_pTimerStub.m_wMsecArrayPos != 0xffff)
            {
                return (uint) (pTimer.m_pTimerStub.m_wMsecArrayPos - (this.m_dwMsecTimerStartPos % 0xea60L));
            }
            int num = this.m_oQueMinuteTimer.Pos2Index(pTimer.m_pTimerStub.m_wMinuteQueuePos);
            return (uint) (((0xea60 - this.m_dwMsecTimerStartPos) + (0xea60 * num)) + pTimer.m_pTimerStub.m_dwMsecOffset);
        }

        public bool HasWait(CTimer pTimer)
        {
            if (pTimer == null)
            {
                return false;
            }
            return pTimer.m_pTimerStub.HasWait();
        }

        /// <summary>
        /// Empties every slot, resets the minute position and fills the queue with 4320 empty
        /// buckets that insert and erase index into; qwCurTickCount becomes the base for Update's
        /// elapsed time.
        /// </summary>
        public bool Init(ulong qwCurTickCount)
        {
            int num;
            for (num = 0; num < this.m_aMsecTimer.Length; num++)
            {
                this.m_aMsecTimer[num] = null;
            }
            this.m_dwMsecTimerStartPos = 0;
            this.m_oQueMinuteTimer.Init(0x10e0);
            for (num = 0; num < 0x10e0L; num++)
            {
                this.m_oQueMinuteTimer.Push(null);
            }
            this.m_qwLastUpdateTime = qwCurTickCount;
            return true;
        }

        /// <summary>
        /// False for null or an unscheduled timer, including one whose count has run out.
        /// </summary>
        public bool KillTimer(CTimer pTimer)
        {
            if (pTimer == null)
            {
                return false;
            }
            if (!pTimer.m_pTimerStub.HasWait())
            {
                return false;
            }
            this._EraseTimer(pTimer);
            return true;
        }

        /// <summary>
        /// Schedules a timer to fire dwCount times (uint.MaxValue for unlimited) every
        /// dwIntervalMsec; 0 becomes 1, while counts of 0 and intervals above
        /// LEGAL_MAX_TIMER_INTERVAL are rejected. A nonzero dwOffsetMsec replaces the interval for
        /// the first firing only. Example: start position 59000 and interval 2000 give position
        /// 61000, bucket 0 offset 1000; at rollover it moves to slot 1000 and fires 2000 ms after
        /// being set.
        /// </summary>
        public bool SetTimer(CTimer pTimer, string strTimerName, uint dwIntervalMsec, uint dwCount, uint dwOffsetMsec)
        {
            if (pTimer == null)
            {
                return false;
            }
            if (dwIntervalMsec == 0)
            {
                dwIntervalMsec = 1;
            }
            if (((dwIntervalMsec == 0) || (dwIntervalMsec > LEGAL_MAX_TIMER_INTERVAL)) || (dwCount == 0))
            {
                return false;
            }
            // A waiting timer is unlinked first, so re-arming restarts its counts instead of
            // leaving a stale entry.
            if (pTimer.m_pTimerStub.HasWait())
            {
                this._EraseTimer(pTimer);
            }
            pTimer.m_pTimerStub.Reset(strTimerName, dwIntervalMsec, dwCount);
            uint dwTriggerMsec = dwIntervalMsec + this.m_dwMsecTimerStartPos;
            if (dwOffsetMsec > 0)
            {
                dwTriggerMsec = dwOffsetMsec + this.m_dwMsecTimerStartPos;
            }
            this._InsertTimer(pTimer, dwTriggerMsec);
            return true;
        }

        /// <summary>
        /// Newline-separated names of scheduled timers: slots in order, then minute buckets from
        /// the front.
        /// </summary>
        public override string ToString()
        {
            long num;
            StringBuilder builder = new StringBuilder();
            for (num = 0L; num < 0xea60L; num += 1L)
            {
                for (CTimer timer = this.m_aMsecTimer[num]; timer != null; timer = timer.m_pTimerStub.m_poNext)
                {
                    if (builder.Length > 0)
                    {
                        builder.Append("\n");
                    }
                    builder.Append(timer.m_pTimerStub.m_strName);
                }
            }
            for (num = 0L; num < this.m_oQueMinuteTimer.Size(); num += 1L)
            {
                for (CTimer timer2 = this.m_oQueMinuteTimer[(int) num]; timer2 != null; timer2 = timer2.m_pTimerStub.m_poNext)
                {
                    if (builder.Length > 0)
                    {
                        builder.Append("\n");
                    }
                    builder.Append(timer2.m_pTimerStub.m_strName);
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Steps once per elapsed millisecond, so the work grows with the gap; equal or earlier
        /// times do nothing.
        /// </summary>
        public void Update(ulong qwCurrentTime)
        {
            if (qwCurrentTime > this.m_qwLastUpdateTime)
            {
                ulong num = (ulong) (qwCurrentTime - this.m_qwLastUpdateTime);
                for (ulong i = 1L; i <= num; i += 1L)
                {
                    this.m_dwMsecTimerStartPos = (uint) (this.m_dwMsecTimerStartPos + 1);
                    // Minute rollover: front-bucket timers move into slots by their offsets, the
                    // bucket is popped and an empty one pushed to keep 4320, and the position
                    // wraps to 0 so slot 0 is checked in this same step.
                    if (60000 == this.m_dwMsecTimerStartPos)
                    {
                        CTimer timer = this.m_oQueMinuteTimer.Front;
                        while (timer != null)
                        {
                            // Saved first because erase and insert reset this timer's links.
                            CTimer poNext = timer.m_pTimerStub.m_poNext;
                            uint nextTriggerTime = this.GetNextTriggerTime(timer);
                            this._EraseTimer(timer);
                            this._InsertTimer(timer, nextTriggerTime);
                            timer = poNext;
                        }
                        this.m_oQueMinuteTimer.Pop();
                        this.m_oQueMinuteTimer.Push(null);
                        this.m_dwMsecTimerStartPos = 0;
                    }
                    // Advances via m_pNextTimer, not the current timer's link, because that timer
                    // is unlinked and possibly re-inserted before the next iteration.
                    for (CTimer timer2 = this.m_aMsecTimer[this.m_dwMsecTimerStartPos]; timer2 != null; timer2 = this.m_pNextTimer)
                    {
                        this.m_pNextTimer = timer2.m_pTimerStub.m_poNext;
                        // Unlinking and rescheduling come before OnTimer, so the callback can kill
                        // or re-arm the timer and sees its updated counts.
                        this._EraseTimer(timer2);
                        // uint.MaxValue is never decremented; any other count stops rescheduling
                        // once it reaches 0.
                        if (timer2.m_pTimerStub.m_dwRemainCount != uint.MaxValue)
                        {
                            timer2.m_pTimerStub.m_dwRemainCount = (uint) (timer2.m_pTimerStub.m_dwRemainCount - 1);
                        }
                        if (timer2.m_pTimerStub.m_dwRemainCount > 0)
                        {
                            // Catch-up when one Update covers several milliseconds: if the next
                            // due time falls inside this batch, the timer is placed one slot past
                            // the batch's end, firing once on the next Update instead of
                            // repeatedly now. Example: num 50, interval 10, due at i 5: 15 <= 50,
                            // so it goes 46 slots ahead, one past the last slot this batch visits.
                            if ((i + timer2.m_pTimerStub.m_dwIntervalMsec) <= num)
                            {
                                this._InsertTimer(timer2, (uint) (this.m_dwMsecTimerStartPos + (num - i)) + 1);
                            }
                            else
                            {
                                // Normal case: one interval after the current position, possibly
                                // landing in a minute bucket.
                                this._InsertTimer(timer2, this.m_dwMsecTimerStartPos + timer2.m_pTimerStub.m_dwIntervalMsec);
                            }
                        }
                        timer2.m_pTimerStub.m_dwTriggerCount = (uint) (timer2.m_pTimerStub.m_dwTriggerCount + 1);
                        timer2.OnTimer();
                    }
                }
                // Recorded after stepping so the next call counts only new milliseconds.
                this.m_qwLastUpdateTime = qwCurrentTime;
            }
        }
    }
}
