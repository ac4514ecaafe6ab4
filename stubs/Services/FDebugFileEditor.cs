using UnityEngine;

/// <summary>
/// Stand-in of the device's text editor that the debug options open on a file: there is no editor,
/// so the file stays as it is and, as when the editor is closed, the given message goes back to the
/// plug-in relay ("zPluginRelay") on the next frame.
/// </summary>
public static class FDebugFileEditor
{
	private const string cRelayObject = "zPluginRelay";

	public static void Show(string filename, string closedMessage)
	{
		Debug.Log("FDebugFileEditor: no editor for " + filename + " in this build");
		EngineLoop.Post(() =>
		{
			GameObject relay = GameObject.Find(cRelayObject);
			if (relay != null)
			{
				relay.SendMessage(closedMessage, filename);
			}
		});
	}
}
