/*
 * Builds a form with one text field and one binary field of UTF-8 bytes, then sends it as an
 * HTTP.Request. It checks the request every frame until it is done or has an exception, which is
 * logged, then logs that it finished.
 */
using UnityEngine;
using System.Collections;

// Creates a form and sends it over multipart HTTP
public class WWWFormTest : MonoBehaviour {
	private string url = "http://www.site.example/";
	
	private IEnumerator Start () {
		WWWForm form = new WWWForm();
		form.AddField("hello", "world");
		form.AddBinaryData("file", System.Text.Encoding.UTF8.GetBytes("AAAA"));
		
		HTTP.Request r = new HTTP.Request(url, form);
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
