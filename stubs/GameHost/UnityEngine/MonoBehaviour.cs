// Stand-in for Unity's engine (UnityEngine): MonoBehaviour with coroutines and Invoke, stepped on the host's "Update" frames.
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

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal float resumeAt;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
        List<Coroutine> routines;
        List<(string method, float at)> invokes;

        // Runs the routine up to its first yield now, as Unity does; the rest on later host frames.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine();
            c.stack.Push(routine);
            (routines ??= new List<Coroutine>()).Add(c);
            Step(c);
            return c;
        }

        public void Invoke(string methodName, float time) => (invokes ??= new List<(string, float)>()).Add((methodName, Time.time + time));

        // One host frame: runs due Invoke calls and resumes coroutines whose wait is over.
        internal void StepScheduled()
        {
            if (invokes != null)
                foreach (var i in invokes.ToArray())
                {
                    if (i.at > Time.time || destroyed) continue;
                    invokes.Remove(i);
                    Lifecycle.Call(this, i.method);
                }
            if (routines != null)
                foreach (var c in routines.ToArray())
                    if (c.resumeAt <= Time.time && !destroyed) Step(c);
        }

        void Step(Coroutine c)
        {
            while (c.stack.Count > 0)
            {
                var top = c.stack.Peek();
                if (!top.MoveNext()) { c.stack.Pop(); continue; }
                if (top.Current is IEnumerator nested) { c.stack.Push(nested); continue; }
                c.resumeAt = Time.time + (top.Current is WaitForSeconds w ? w.seconds : 0f);
                return;
            }
            routines.Remove(c);
        }
    }
}
