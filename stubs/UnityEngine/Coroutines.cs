// Stands in for the Unity engine: coroutines and what they yield.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    // Runs up to its first yield at once, then on from the frame loop. Yields: null (next frame),
    // WaitForSeconds (scaled time), a nested IEnumerator or Coroutine, or any object with
    // keepWaiting or isDone (a WWW) until it is done.
    public sealed class Coroutine : YieldInstruction
    {
        internal static readonly List<Coroutine> all = new List<Coroutine>();
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        MonoBehaviour owner;
        object wait;
        float until;
        int frame;
        bool done;

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner };
            if (!owner.gameObject.Runs)
            {
                Debug.LogError("Coroutine couldn't be started because the game object is inactive!");
                c.done = true;
                return c;
            }
            c.stack.Push(routine);
            c.Advance();
            if (!c.done)
            {
                all.Add(c);
            }
            return c;
        }

        void Advance()
        {
            while (stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                bool more = false;
                MonoBehaviour.Guard(() => more = top.MoveNext());
                if (!more)
                {
                    stack.Pop();
                    continue;
                }
                if (top.Current is IEnumerator inner)
                {
                    stack.Push(inner);
                    continue;
                }
                wait = top.Current;
                frame = EngineHost.frame;
                until = Time.time + (wait is WaitForSeconds w ? w.seconds : 0);
                return;
            }
            done = true;
        }

        bool Ready()
        {
            switch (wait)
            {
                case null:
                    return EngineHost.frame > frame;
                case WaitForSeconds _:
                    // Ready is checked in the same Step's Tick as the yield when the coroutine was
                    // started during Start or Update, so a WaitForSeconds of zero or less resumes
                    // in the frame it was yielded (until equals Time.time, say 3 >= 3), unlike
                    // Unity, which resumes it no sooner than the next frame.
                    return Time.time >= until;
                case Coroutine c:
                    return c.done;
            }
            var keepWaiting = wait.GetType().GetProperty("keepWaiting");
            if (keepWaiting != null)
            {
                return !(bool)keepWaiting.GetValue(wait);
            }
            var isDone = wait.GetType().GetProperty("isDone");
            return isDone == null ? EngineHost.frame > frame : (bool)isDone.GetValue(wait);
        }

        // Stops with its behaviour's object when that is destroyed or switched off.
        internal static void Tick()
        {
            foreach (Coroutine c in all.ToArray())
            {
                if (!c.owner || !c.owner.gameObject.Runs)
                {
                    c.done = true;
                }
                else if (!c.done && c.Ready())
                {
                    c.Advance();
                }
            }
            all.RemoveAll(c => c.done);
        }
    }
}
