// Stand-in for Unity's coroutine types: Coroutine, YieldInstruction, WaitForSeconds (scaled time),
// WaitForSecondsRealtime (unscaled time), CustomYieldInstruction and AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float waitTime;
        double until = -1;
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        /// <summary>
        /// Once the wait has passed, until stays set and Reset is the empty base one, so yielding
        /// the same instance again ends at once. Unity's version clears its deadline when the wait
        /// ends, so a reused instance waits the full time again.
        /// </summary>
        public override bool keepWaiting
        {
            get
            {
                if (until < 0) until = Time.unscaled + waitTime;
                return Time.unscaled + 1e-6 < until;
            }
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        volatile bool done;
        public bool isDone { get => done; internal set => done = value; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal bool done;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        long readyStep;
        double until;
        object waitFor;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }

        internal bool Ready => PlayerLoop.stepIndex >= readyStep && Time.scaled + 1e-6 >= until
            && (waitFor == null || (waitFor is Coroutine c ? c.done : ((AsyncOperation)waitFor).isDone));

        // Runs until the next yield; a yielded IEnumerator runs nested, an exception ends only this coroutine.
        internal void Resume()
        {
            waitFor = null; until = double.NegativeInfinity;
            while (!done)
            {
                var top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { done = true; Debug.LogException(e); return; }
                if (done) return;
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count > 0) continue;
                    done = true;
                    // Whoever waits on this coroutine goes on in the same frame.
                    foreach (var waiter in PlayerLoop.coroutines.ToArray())
                        if (!waiter.done && waiter.waitFor == this && PlayerLoop.stepIndex >= waiter.readyStep) waiter.Resume();
                    return;
                }
                var yielded = top.Current;
                if (yielded is IEnumerator nested) { stack.Push(nested); continue; }
                readyStep = PlayerLoop.stepIndex + 1;
                if (yielded is WaitForSeconds w) until = Time.scaled + w.seconds;
                else if (yielded is Coroutine || yielded is AsyncOperation) waitFor = yielded;
                return;
            }
        }
    }
}
