// Stand-in for UnityEngine's coroutine types and yield instructions (real: run by the stand-in player loop).
using System;
using System.Collections;
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
    public partial class YieldInstruction { }

    public sealed partial class Coroutine : YieldInstruction
    {
        internal enum Wait { Frame, Seconds, Coroutine, Async }
        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Root;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal readonly List<Coroutine> m_Waiters = new List<Coroutine>();
        internal Wait m_Wait;
        internal object m_On;
        internal double m_Until;
        internal int m_YieldFrame;
        internal bool m_Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator root) { m_Owner = owner; m_Root = root; m_Stack.Push(root); }
    }

    public abstract partial class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed partial class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public partial class WaitForSecondsRealtime : CustomYieldInstruction
    {
        double m_Until = -1;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                // Engine.realtime grows by the fixed frame step each frame, not by wall-clock time
                // as Unity's Time.realtimeSinceStartup does. The wait therefore counts simulated
                // frames: 0.5 s at 1/60 s per frame is about 30 frames.
                if (m_Until < 0) m_Until = Engine.realtime + waitTime;
                if (Engine.realtime < m_Until) return true;
                m_Until = -1;
                return false;
            }
        }
        public override void Reset() => m_Until = -1;
    }

    public partial class AsyncOperation : YieldInstruction
    {
        Action<AsyncOperation> m_Completed;
        internal bool m_Done = true;
        internal float m_Progress;

        public float progress => m_Done ? 1f : m_Progress;
        public event Action<AsyncOperation> completed
        {
            // A handler added after the operation is done runs on the next frame through
            // Engine.Later. Unity calls such a handler at once, during the add.
            add { if (m_Done) Engine.Later(() => value(this)); else m_Completed += value; }
            remove => m_Completed -= value;
        }
        internal void Complete()
        {
            if (m_Done) return;
            m_Done = true;
            var c = m_Completed;
            m_Completed = null;
            if (c == null) return;
            try { c(this); } catch (Exception e) { Debug.LogException(e); }
        }
    }
}
