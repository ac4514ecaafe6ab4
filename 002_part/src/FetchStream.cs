/*
 * Sends a GET to url when the component starts and checks it every frame until it is done or has
 * an exception, which is logged, then logs that it finished.
 */
using UnityEngine;
using System.Collections;

// This example demonstrates how to use chunked transfers
public class FetchStream : MonoBehaviour {
	
	private string url = "http://nodes.site.example:1337/";
	
	private IEnumerator Start () {
		HTTP.Request r = new HTTP.Request("GET", url);
		r.Send();
		
		while (true) {
			if (r.exception != null) {
				Debug.Log(r.exception.ToString());
				break;
			}
			if (r.isDone) {
				break;
			}
			
			yield return new WaitForEndOfFrame();
		}
		Debug.Log("Stream has finished");
	}
}
