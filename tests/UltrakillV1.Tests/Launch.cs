using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;

namespace UltrakillV1.Tests
{
    /// <summary>
    /// One game launch: the plug-in, its setup library and the game stand-in loaded afresh in their
    /// own load context, as in a new game process (their classes keep static state and hooks), and
    /// the loader's part done there as example/Program.cs does it. The console goes to Log until
    /// Dispose.
    /// </summary>
    public sealed class Launch : AssemblyLoadContext, IDisposable
    {
        static readonly string[] Own = { "UltrakillV1", "UltrakillV1.Setup", "GameHost", "AssetsTools.NET" };
        const BindingFlags Statics = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        public readonly StringWriter Log = new StringWriter();
        readonly TextWriter _console = Console.Out;
        readonly dynamic _manager;

        public Launch() : base("launch")
        {
            Console.SetOut(Log);
            _manager = Activator.CreateInstance(Type("UnityEngine.GameObject"), "BepInEx_Manager");
            _manager.AddComponent(Type("UltrakillV1.UltrakillV1Plugin"));
            Type("UnityEngine.SceneManagement.SceneManager").GetMethod("LoadScene").Invoke(null, new object[] { "title" });
        }

        protected override Assembly Load(AssemblyName name) =>
            Own.Contains(name.Name) ? LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll")) : null;

        public Type Type(string name) => Own.Select(a => LoadFromAssemblyName(new AssemblyName(a)).GetType(name)).First(t => t != null);

        /// <summary>A static field or property of one of the launch's classes.</summary>
        public dynamic Static(string type, string member)
        {
            Type t = Type(type);
            FieldInfo field = t.GetField(member, Statics);
            return field != null ? field.GetValue(null) : t.GetProperty(member, Statics).GetValue(null);
        }

        public void Frame()
        {
            Type time = Type("UnityEngine.Time");
            time.GetProperty("deltaTime").SetValue(null, 1f / 60f);
            time.GetProperty("time").SetValue(null, (float)time.GetProperty("time").GetValue(null) + 1f / 60f);
            _manager.SendMessage("Update");
            _manager.SendMessage("LateUpdate");
            _manager.SendMessage("OnGUI");
        }

        public void Dispose() => Console.SetOut(_console);
    }
}
