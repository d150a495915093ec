// Stand-in for Unity's UnityEngine.Coroutine and AsyncOperation (Unity is not on this machine).
// A coroutine runs at once up to its first yield; PlayerLoopDriver then resumes it once a frame, after the
// Updates. What it yields decides when it goes on:
// - null, a number or any other value: the next frame, in the order the coroutines yielded (as Unity queues them);
// - an IEnumerator: that routine runs at once as part of this coroutine, which goes on when it ends;
// - a Coroutine: when that coroutine has ended (at once if it already has);
// - an AsyncOperation: the first frame in which it is done.
// An exception thrown inside a coroutine is logged and ends that coroutine, as in Unity.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Coroutine
    {
        static readonly List<Coroutine> running = new List<Coroutine>();

        internal readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        int suspendedFrame;
        Coroutine waitingFor;
        AsyncOperation waitingOperation;
        bool finished;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal static void Started(Coroutine coroutine)
        {
            running.Add(coroutine);
            coroutine.Step();
        }

        internal void Stop()
        {
            finished = true;
            stack.Clear();
        }

        bool Ready
        {
            get
            {
                if (waitingFor != null)
                    return waitingFor.finished;
                if (waitingOperation != null)
                    return waitingOperation.isDone;
                return Time.frameCount > suspendedFrame;
            }
        }

        /// <summary>Runs the routine until it yields something to wait for, or ends.</summary>
        void Step()
        {
            waitingFor = null;
            waitingOperation = null;
            while (!finished && stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish();
                    return;
                }
                if (finished)
                    return;
                if (!moved)
                {
                    stack.Pop();
                    continue;
                }
                switch (top.Current)
                {
                    case Coroutine other:
                        if (other.finished)
                            continue;
                        waitingFor = other;
                        return;
                    case AsyncOperation operation:
                        if (operation.isDone)
                            continue;
                        waitingOperation = operation;
                        return;
                    case IEnumerator nested:
                        stack.Push(nested);
                        continue;
                    default:
                        suspendedFrame = Time.frameCount;
                        running.Remove(this);
                        running.Add(this);
                        return;
                }
            }
            Finish();
        }

        void Finish()
        {
            finished = true;
            stack.Clear();
            owner.coroutines.Remove(this);
            // Whoever waits on this coroutine goes on at once.
            foreach (Coroutine waiter in running.ToArray())
                if (waiter.waitingFor == this && !waiter.finished)
                    waiter.Step();
        }

        /// <summary>Resumes every coroutine whose wait is over (the frame loop's coroutine phase).</summary>
        internal static void ResumeAll()
        {
            foreach (Coroutine coroutine in running.ToArray())
                if (!coroutine.finished && coroutine.Ready)
                    coroutine.Step();
            running.RemoveAll(c => c.finished);
        }
    }

    /// <summary>An operation that finishes over frames; a coroutine may yield it to wait until isDone.</summary>
    public class AsyncOperation
    {
        public bool isDone { get; internal set; }
    }
}
