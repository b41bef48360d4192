// Stand-in for Reporter (an in-game log viewer plug-in): OnLog is raised for every log, via the engine's
// Application.logMessageReceived.
using UnityEngine;

public static class Reporter {
    public static event Application.LogCallback OnLog {
        add { Application.logMessageReceived += value; }
        remove { Application.logMessageReceived -= value; }
    }
}
