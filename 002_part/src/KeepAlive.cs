using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// This example demostrates the staticly exposed socket pool. This is the little gem
// that keeps the library fast and clean. 
// 
// Have a look at your network activity monitor. When looking at the connection details via lsof (Mac)
// you should notice that a small amount of sockets are better than a lot of sockets! So once initial
// connection is made all 30 requests should come through within miliseconds.
public class KeepAlive : MonoBehaviour {
	
	private string url = "http://gamma.local:1337/";
	public int count = 30;
	
	private IEnumerator Start () {
		List<HTTP.Request> requests = new List<HTTP.Request>();
		
		// Counts the public field down, so it reads 0 afterwards. A count of 0 or less sends
		// nothing.
		while (count > 0) {
			count--;
			HTTP.Request r = new HTTP.Request("GET", url);
			r.Send();
			requests.Add(r);
		}
		
		// Wait for requests to see sockets in lsof
		
		while (true) {
			bool done = true;
			foreach(HTTP.Request r in requests) {
				// A single unfinished request keeps the loop waiting.
				done &= r.isDone;
				// Errors are logged on every poll, so the same exception can appear several times.
				if(r.exception != null)
					Debug.Log(r.exception.ToString());
			}
			
			// The wait comes before the done check, so this always pauses at least one second,
			// even with no requests.
			yield return new WaitForSeconds(1f);
			
			if(done) break;
		}
		
		foreach(HTTP.Request r in requests) {
			if(r.exception != null)
				Debug.Log(r.exception.ToString());
			else
				Debug.Log(r.response.Text);
		}

		Debug.Log("Finished.");
	}
}
