/*
 * Customizes the scene console window: each draw renders the logs, an extra debug section and the
 * buttons, then makes the title bar draggable.
 */
using UnityEngine;
using mitevex;

class GameConsole : mitevex.SceneConsole
{
	//-----------------------------------------------------------
	public GameConsole():base()
	{
	}

	override public void ConsoleWindow(int windowID)
	{
		drawLogs();
		drawDebugIt();
		drawButtons();
		GUI.DragWindow( titleBarRect );
	}

	private void drawDebugIt()
	{
	}
}
