// Stand-in for the game (RoR2): the application-wide hooks and switches (fixed-update event, pause, chat, console); the host drives or reads them.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    // The game keeps one on its application object; a host that adds it and drives its frames raises these events.
    public class RoR2Application : MonoBehaviour
    {
        public static RoR2Application instance { get; private set; }
        public static event Action onFixedUpdate;
        public static event Action onUpdate;

        private void Awake() => instance = this;
        private void FixedUpdate() => onFixedUpdate?.Invoke();
        private void Update() => onUpdate?.Invoke();
    }

    public static class PauseManager
    {
        public static bool isPaused { get; set; }
    }

    public static class Chat
    {
        internal static readonly List<string> Messages = new List<string>();

        public static void AddMessage(string message) => Messages.Add(message);
    }

    public class Console
    {
        public class BaseConVar
        {
            public virtual string GetString() => "";
        }

        public static Console instance { get; private set; }

        public BaseConVar FindConVar(string name) => null;
    }
}
