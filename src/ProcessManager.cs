/*
 * Runs chained processes as small state machines driven by a per-frame Update. A Process moves
 * from Ready through Running to Succeeded, Failed or Aborted, raising a cancellable changing event
 * and then a changed event, and calls UnInit once it reaches a final state. ProcessManager keeps
 * one list stepped with the caller's elapsed time and one stepped with measured wall-clock time;
 * processes attached during a pass wait in a second list and join at its end. When a process
 * succeeds its Child is attached next, and dead processes are freed and dropped after each pass.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using OBBENOR.common.objectpool.collections;

namespace OBBENOR
{
    //这里的状态不变更，用来别人添加onstatechanging
    public class ProcessStateChangedEventArgs : EventArgs
    {
        public ProcessState OldState { get; private set; }
        public ProcessState NewState { get; private set; }
        public void Init(ProcessState oldState, ProcessState newState)
        {
            OldState = oldState;
            NewState = newState;
        }
    }

    //用来允许/拒绝进行接下去的状态变化,例如叠加buff取消等
    public class ProcessStateChangingEventArgs : EventArgs
    {
        public ProcessState OldState { get; private set; }
        public ProcessState NewState { get; private set; }
        /// <summary>
        /// Init resets Cancel to false; a handler that sets it to true keeps the process in its old
        /// state and suppresses OnStateChanged.
        /// </summary>
        public bool Cancel { get; set; }

        public void Init(ProcessState oldState, ProcessState newState)
        {
            OldState = oldState;
            NewState = newState;
            Cancel = false;
        }
    }

    public abstract class Process
    {
        // 状态有更改
        public common.Event<Process, ProcessStateChangingEventArgs> OnStateChanging;

        // 状态已改变
        public common.Event<Process, ProcessStateChangedEventArgs> OnStateChanged;

        /// <summary>
        /// Successor that ProcessManager attaches once this process succeeds; while BreakChain is
        /// in effect, assignments are ignored.
        /// </summary>
        public Process Child
        {
            get { return child; }
            set {
                if (breakChain)
                    return;
                child = value;
            }
        }
        //返回是否初始化成功
        public bool Init()
        {
            // When OnInit returns false the state stays Ready, so _UpdateProcess calls Init again
            // on the process's next step.
            if (OnInit())
            {
                State = ProcessState.Running;
                return true;
            }
            return false;
        }
        public void UnInit()
        {
            OnUnInit();
        }

        //初始state必须是ready
        public bool IsDead
        {
            get
            {
                // These three states are final: the State setter ignores every later assignment
                // once one of them is reached.
                return State == ProcessState.Succeeded ||
                    State == ProcessState.Failed ||
                    State == ProcessState.Aborted;
            }
        }

        public ProcessState State
        {
            get { return state; }
            // Unchanged values and any change on a dead process are ignored, so Abort after
            // Succeed keeps Succeeded and UnInit runs at most once until Ready resets the state.
            private set
            {
                // 过程已经终止，或者状态没有变化，无需进一步处理
                if (state != value && !IsDead)
                {
                    if (OnStateChanging != null)
                    {
                        // changingArgs and changedArgs are single static instances shared by every
                        // Process and re-initialised on each change.
                        changingArgs.Init(state, value);
                        OnStateChanging(this, changingArgs);

                        //处理事件中告知需要反悔
                        if (changingArgs.Cancel)
                            return;
                    }

                    var oldState = state;
                    state = value;

                    if (OnStateChanged != null)
                    {
                        changedArgs.Init(oldState, state);
                        // The field is already updated when OnStateChanged handlers run, and
                        // UnInit for a dead process runs only after them.
                        OnStateChanged(this, changedArgs);
                    }

                    // 状态已经终止，清理之
                    if (IsDead)
                        UnInit();
                }
            }
        }

        public virtual void Succeed()
        {
            State = ProcessState.Succeeded;
        }

        public virtual void Fail()
        {
            State = ProcessState.Failed;
        }

        public virtual void Abort()
        {
            State = ProcessState.Aborted;
        }

        // 重新引用之，如果放到pool里的对象，需要从pool里重新获取时调用
        // 调这个函数的对象有责任reset所有状态
        public void Ready()
        {
            // Writes the field directly, bypassing the setter, so no events fire and the
            // dead-state guard does not block the reset.
            state = ProcessState.Ready;
            Freed = false;
        }

        public virtual void BreakChain()
        {
            // The child is only unreferenced here, not freed as Clear does; FormChain later
            // re-enables Child assignment but does not restore it.
            breakChain = true;
            if (child != null)
            {
                child = null;
            }
        }

        public virtual void FormChain()
        {
            breakChain = false;
        }

        public abstract void Update(uint elapsedMS);
        public virtual bool OnInit() { return true; }  //返回是否初始化成功
        public virtual void OnUnInit() { }

        // ProcessManager里有引用，所以需要保证离开ProcessManager时能清除
        // 否则可能pool不能回收这个对象
        public virtual void Clear()
        {
            // Both event fields are released and nulled through common.Event.FreeAndNull, and a
            // child still attached is freed together with its parent.
            common.Event.FreeAndNull(ref OnStateChanging);
            common.Event.FreeAndNull(ref OnStateChanged);

            if (child != null)
            {
                child.Free();
                child = null;
            }
            breakChain = false;
        }

        public virtual void Free()
        {
            // Freed makes Free idempotent, so a process freed by Update, RunImmediately or Clear
            // is not cleared twice.
            if (Freed) {
                return;
            }
            Clear();
            Freed = true;
        }

        private static ProcessStateChangedEventArgs changedArgs = new ProcessStateChangedEventArgs();
        private static ProcessStateChangingEventArgs changingArgs = new ProcessStateChangingEventArgs();

        private ProcessState state;
        private Process child;
        public bool Freed { get; set; }

        private bool breakChain;
    }


    // 继承pool必须有new，且新生成一个new出来的object不会是Freed状态，会调用Ready完成初始化和链接pool
    public abstract class ProcessPool<T> : CachedObject<T> where T : Process, new()
    {
        /// <summary>
        /// Hides CachedObject&lt;T&gt;.Allocate so every pooled process comes back through Ready,
        /// with state Ready and Freed false.
        /// </summary>
        public static new T Allocate()
        {
            var item = CachedObject<T>.Allocate();
            item.Ready();
            return item;
        }
    }

    public class ProcessManager
    {
        /// <summary>
        /// Process being stepped right now; nested runs save and restore it, and Update resets it
        /// to null at the end of a pass.
        /// </summary>
        private Process currentProcess;

        /// <summary>
        /// Processes stepped with the elapsedMS given to Update; nextProcesses collects those
        /// attached during a pass, so the list being iterated is not changed.
        /// </summary>
        private List<Process> currentProcesses = new List<Process>();
        private List<Process> nextProcesses = new List<Process>();

        /// <summary>
        /// Same pair for processes stepped with the measured delta from _RealDeltaTime.
        /// </summary>
        private List<Process> currentRealTimeProcesses = new List<Process>();
        private List<Process> nextRealTimeProcesses = new List<Process>();

        private long lastNS;
        private int lastTickCount = Environment.TickCount;
        private Stopwatch watch = Stopwatch.StartNew();
        /// <summary>
        /// Nanoseconds per Stopwatch tick by integer division; a frequency of 10,000,000 gives 100.
        /// </summary>
        private long nsPerTick = 1000000000 / Stopwatch.Frequency;

        /// <summary>
        /// Delegates created once in the constructor and passed to _UpdateProcess as the way a
        /// succeeded process's child is attached.
        /// </summary>
        private Action<Process> attachRealTime;
        private Action<Process> _attachRealTime;
        private Action<Process> attach;

        /// <summary>
        /// True while Update or RunImmediately is stepping processes; Attach then queues instead of
        /// running at once.
        /// </summary>
        private bool updating;

        public ProcessManager()
        {
            attachRealTime = AttachRealTime;
            _attachRealTime = _AttachRealTime;
            attach = Attach;
        }

        uint _RealDeltaTime()
        {
            uint delta = 0;
            if (Stopwatch.IsHighResolution)
            {
                var nowNS = watch.ElapsedTicks * nsPerTick;
                // Whole milliseconds since lastNS; lastNS moves only when at least 1 ms has
                // passed, so fractions carry over: two calls 0.6 ms apart return 0, then 1.
                delta = (uint)((nowNS - lastNS) / 1000000);
                if (delta > 0)
                {
                    lastNS = nowNS;
                }
            }
            else
            {
                var nowTickCount = Environment.TickCount;
                // Fallback: difference of Environment.TickCount values, with lastTickCount
                // advanced on every call.
                delta = (uint)(nowTickCount - lastTickCount);
                lastTickCount = nowTickCount;
            }
            return delta;
        }

        // 如果不是 Allocate 出来（已经 Ready 的实例），需要自己调 Process.Ready() 保证还没初始化
        // 因为 Attach 过程可能进入 Succeed， 发送 Succeed 事件
        public void Attach(Process process)
        {
            // Outside a pass the process gets its first step at once; RunImmediately sets
            // updating, so its follow-up Attach queues the survivor.
            if (!updating)
            {
                RunImmediately(process);
                return;
            }
            // Queued processes join at the end of the running pass and are first stepped in the
            // next one; one attached between passes is first stepped by the second Update after
            // it.
            nextProcesses.Add(process);
        }

        //立刻调用car,然后下一帧attach,只会在succeed时有用,否则没意义
        public void AttachRealTime(Process process)
        {
            // Steps the process once with 0 ms right away; a succeeded process's child goes
            // straight to nextRealTimeProcesses without its own immediate step.
            var oldProcess = currentProcess;
            _UpdateProcess(0, process, _attachRealTime);
            if (!process.IsDead)
            {
                _AttachRealTime(process);
            }
            currentProcess = oldProcess;
        }

        void _AttachRealTime(Process process)
        {
            nextRealTimeProcesses.Add(process);
        }

        public void Update(uint elapsedMS)
        {
            updating = true;
            var realDeltaTime = _RealDeltaTime();
            using (var pooled = CollectionPool<List<Process>, Process>.GetPooledObject())
            {
                var toRemove = pooled.Object;
                for (int i = 0; i < currentProcesses.Count; ++i)
                {
                    var process = currentProcesses[i];
                    // Children of processes that succeed in this step go to attach, which queues
                    // them because updating is true.
                    _UpdateProcess(elapsedMS, process, attach);

                    // 结束的process需要清理
                    if (process.IsDead)
                        toRemove.Add(process);
                }

                // Dead processes are freed and removed only after the loop, so indexes stay valid
                // while iterating.
                foreach (var process in toRemove)
                {
                    process.Free();
                    currentProcesses.Remove(process);
                }


                // 加入没有更新到的process
                currentProcesses.AddRange(nextProcesses);
                nextProcesses.Clear();
                // Emptied so the same pooled list serves the real-time pass.
                toRemove.Clear();

                //下面处理realtime的
                for (int i = 0; i < currentRealTimeProcesses.Count; ++i)
                {
                    var process = currentRealTimeProcesses[i];
                    // Real-time processes get the wall-clock delta, and their children go through
                    // AttachRealTime, which gives them an immediate 0 ms step.
                    _UpdateProcess(realDeltaTime, process, attachRealTime);

                    // 结束的process需要清理
                    if (process.IsDead)
                        toRemove.Add(process);
                }

                foreach (var process in toRemove)
                {
                    process.Free();
                    currentRealTimeProcesses.Remove(process);
                }


                // 加入没有更新到的process
                currentRealTimeProcesses.AddRange(nextRealTimeProcesses);
                nextRealTimeProcesses.Clear();
                currentProcess = null;
            }
            updating = false;
        }

        public void Clear()
        {
            // Abort does nothing on dead processes and Free nothing on freed ones, so every list
            // can be aborted and freed as it stands.
            _AbortAll(currentProcesses);
            _AbortAll(nextProcesses);

            _AbortAll(currentRealTimeProcesses);
            _AbortAll(nextRealTimeProcesses);
        }
        void _AbortAll(List<Process> processes)
        {
            foreach (var process in processes)
            {
                process.Abort();
                process.Free();
            }
            processes.Clear();
        }

        private void _UpdateProcess(uint elapsedMS, Process process, Action<Process> attach)
        {
            currentProcess = process;
            uint realElapsed = elapsedMS;
            // 启动
            if (process.State == ProcessState.Ready)
            {
                // On success the process is stepped in this same call, with 0 ms instead of the
                // given elapsed time.
                process.Init();
                // 第一次update 传入0
                realElapsed = 0;
            }

            // 运行process，实际处理跳转状态什么的
            if (process.State == ProcessState.Running)
            {
                // Update may call Succeed, Fail or Abort, so the state is checked again below
                // within the same step.
                process.Update(realElapsed);
            }

            // 成功运行完就启动下一个process
            if (process.State == ProcessState.Succeeded && process.Child != null)
            {
                // The child is handed over and cleared, so this process's Free no longer frees it;
                // failed or aborted processes keep their child until Free.
                attach(process.Child);
                process.Child = null;
            }
        }

        public void RunImmediately(Process process)
        {
            // Saving and restoring updating and currentProcess lets a call made inside an Update
            // pass leave that pass untouched.
            var oldUpdating = updating;
            updating = true;
            var oldProcess = currentProcess;
            _UpdateProcess(0, process, attach);
            if (!process.IsDead)
            {
                Attach(process);
            }
            else
            {
                // A process that dies in its first step is freed at once and never enters a list.
                process.Free();
            }
            currentProcess = oldProcess;
            updating = oldUpdating;
        }

        public Process CurrentProcess
        {
            get { return currentProcess; }
            set { currentProcess = value; }
        }
    }
}
