// The Unity player's part and no more: an Android device's platform and folders, the update server stand-in
// as the process's HTTP proxy, AppStart on the first object, then frames until every coroutine has ended or
// the game quits. Usage: example PERSISTENT_FOLDER [UPDATE_SERVER_FOLDER]
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using com.game.start;
using UnityEngine;

string top = Path.Combine(AppContext.BaseDirectory, "../../../..");
Application.platform = RuntimePlatform.Android;
Application.dataPath = Path.GetFullPath(top + "/src/client/Assets");
Application.persistentDataPath = args[0];
UpdateServer server = new UpdateServer(args.Length > 1 ? args[1] : top + "/stubs/UpdateServer/sample");
HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + server.port);
new GameObject().AddComponent(typeof(AppStart));
while (MonoBehaviour.PlayFrame() && Application.hasQuit == false)
{
}
