// Stand-in for Unity's engine (UnityEngine): MonoBehaviour with coroutines and Invoke, stepped on the host's "Update" frames.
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
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal float resumeAt;
        internal bool done;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
        List<Coroutine> routines;
        List<(string method, float at, float repeat)> invokes;

        public bool useGUILayout { get; set; } = true;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine();
            c.stack.Push(routine);
            (routines ??= new List<Coroutine>()).Add(c);
            Step(c);
            return c;
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) { routine.done = true; routines?.Remove(routine); } }
        public void StopCoroutine(IEnumerator routine) => routines?.RemoveAll(c => c.stack.Contains(routine) && (c.done = true));
        public void StopAllCoroutines() { routines?.ForEach(c => c.done = true); routines?.Clear(); }

        public void Invoke(string methodName, float time) => (invokes ??= new List<(string, float, float)>()).Add((methodName, Time.time + time, -1f));
        public void InvokeRepeating(string methodName, float time, float repeatRate) => (invokes ??= new List<(string, float, float)>()).Add((methodName, Time.time + time, repeatRate));
        public void CancelInvoke() => invokes?.Clear();
        public void CancelInvoke(string methodName) => invokes?.RemoveAll(i => i.method == methodName);
        public bool IsInvoking(string methodName) => invokes != null && invokes.Exists(i => i.method == methodName);

        public static void print(object message) => Debug.Log(message);

        // One host frame: runs due Invoke calls and resumes coroutines whose wait is over.
        internal void StepScheduled()
        {
            if (invokes != null)
                foreach (var i in invokes.ToArray())
                {
                    if (i.at > Time.time || destroyed) continue;
                    invokes.Remove(i);
                    if (i.repeat >= 0f) invokes.Add((i.method, Time.time + i.repeat, i.repeat));
                    Lifecycle.Call(this, i.method);
                }
            if (routines != null)
                foreach (var c in routines.ToArray())
                    if (!c.done && c.resumeAt <= Time.time && !destroyed) Step(c);
        }

        void Step(Coroutine c)
        {
            while (c.stack.Count > 0)
            {
                var top = c.stack.Peek();
                if (!top.MoveNext()) { c.stack.Pop(); continue; }
                switch (top.Current)
                {
                    case WaitForSeconds w: c.resumeAt = Time.time + w.seconds; return;
                    case IEnumerator nested: c.stack.Push(nested); continue;
                    default: c.resumeAt = Time.time; return;
                }
            }
            c.done = true;
            routines?.Remove(c);
        }
    }
}
