// Does the mod loader's part (a stand-in for BepInEx's chainloader): it creates the plug-in's
// object and adds UltrakillV1Plugin to it (Awake runs), lets the game enter its title screen,
// drives frames of Update, LateUpdate and OnGUI at the game's 60 a second for the seconds given
// as its first argument (2 without one), then destroys the object (OnDestroy). The plug-in logs
// to the console.
using System.Diagnostics;
using System.Threading;
using UltrakillV1;
using UnityEngine;
using UnityEngine.SceneManagement;

double seconds = args.Length > 0 ? double.Parse(args[0], System.Globalization.CultureInfo.InvariantCulture) : 2;

var manager = new GameObject("BepInEx_Manager");
manager.AddComponent<UltrakillV1Plugin>();
SceneManager.LoadScene("title");

var clock = Stopwatch.StartNew();
for (int frame = 0; frame < (int)(seconds * 60); frame++)
{
    Time.deltaTime = 1f / 60f;
    Time.time += Time.deltaTime;
    manager.SendMessage("Update");
    manager.SendMessage("LateUpdate");
    manager.SendMessage("OnGUI");
    var rest = System.TimeSpan.FromSeconds((frame + 1) / 60.0) - clock.Elapsed;
    if (rest > System.TimeSpan.Zero) Thread.Sleep(rest);
}

Object.Destroy(manager);
