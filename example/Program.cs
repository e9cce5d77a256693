// Does the mod loader's part (a stand-in for BepInEx's chainloader): it creates the plug-in's
// object and adds UltrakillV1Plugin to it (Awake runs), lets the game enter its title screen,
// drives frames of Update, LateUpdate and OnGUI, then destroys the object (OnDestroy). The
// plug-in logs to the console.
using UltrakillV1;
using UnityEngine;
using UnityEngine.SceneManagement;

var manager = new GameObject("BepInEx_Manager");
manager.AddComponent<UltrakillV1Plugin>();
SceneManager.LoadScene("title");

for (int frame = 0; frame < 120; frame++)
{
    Time.deltaTime = 1f / 60f;
    Time.time += Time.deltaTime;
    manager.SendMessage("Update");
    manager.SendMessage("LateUpdate");
    manager.SendMessage("OnGUI");
}

Object.Destroy(manager);
