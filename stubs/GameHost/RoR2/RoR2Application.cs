// Stand-in for the game (RoR2): the application-wide hooks and switches (fixed-update event, pause, chat, console); the host drives or reads them.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    // The game keeps one on its application object; a host that adds it and drives its fixed frames raises onFixedUpdate.
    public class RoR2Application : MonoBehaviour
    {
        public static event Action onFixedUpdate;

        private void FixedUpdate() => onFixedUpdate?.Invoke();
    }

    public static class PauseManager
    {
        public static bool isPaused { get; }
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

        public static Console instance { get; }

        public BaseConVar FindConVar(string name) => null;
    }
}
