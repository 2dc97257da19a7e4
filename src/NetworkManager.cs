using UnityEngine;

public class NetworkManager {
	
	// The game's log goes to the console.
	public static void addToLog(string text){
		Debug.Log(text);
	}
}
