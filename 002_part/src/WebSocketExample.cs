using UnityEngine;
using System.Collections;

// Opens a websocket connection and sends a few text messages
public class WebSocketExample : MonoBehaviour {
	private IEnumerator Start () {
		// Wait for the event system to register async calls
		yield return null;
		
		HTTP.WebSocket ws = new HTTP.WebSocket();
		// The dispatcher runs before Connect so that connection and message events have a
		// coroutine to deliver them.
		StartCoroutine(ws.Dispatcher());
		Debug.Log(ws);
		
		ws.Connect("http://echo.example:8080/");
		// The handler is attached before any Send, so replies to all three messages reach it.
		ws.OnTextMessageRecv += delegate(string e) {
			Debug.Log("Reply came from server -> " + e);		
		};
		ws.Send("Hello");
		ws.Send("Hello again!");
		ws.Send("Goodbye");	
	}
}
