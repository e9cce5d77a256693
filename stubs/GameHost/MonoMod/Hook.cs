// Stand-in for MonoMod.RuntimeDetour (MonoMod): Hook is plain here and detours nothing.
using System;
using System.Reflection;

namespace MonoMod.RuntimeDetour
{
    public class Hook : IDisposable
    {
        public Hook(MethodBase from, MethodInfo to) { }
        public void Dispose() { }
    }
}
