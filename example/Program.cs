// The host's part, as the Unity engine would play it: a GameObject with the GameController, started,
// then one frame of 0.1 s after another for the game seconds asked.
// Usage: dotnet run --project example -- [scenario file] [game seconds]
using UnityEngine;

GameController controller = new GameObject("Game").AddComponent<GameController>();
if(args.Length > 0){
	controller.scenarioFile = args[0];
}
float seconds = args.Length > 1 ? float.Parse(args[1], System.Globalization.CultureInfo.InvariantCulture) : 60;
controller.Start();
Time.deltaTime = 0.1f;
for(int frame = 0 ; frame < seconds*10 ; frame++){
	controller.Update();
}
