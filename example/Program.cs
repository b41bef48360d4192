// The start: dotnet run --project example -- DATA [--profile N] [--ab]
// Builds the scene, runs frames in real time and takes commands from standard input:
//   run N | key KEYCODE | click PATH | send PATH METHOD | quit
using System;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        int profileId = 1;
        bool useAssetBundle = false, ok = true;
        for (int i = 1; i < args.Length; i++) {
            if (args[i] == "--profile" && i + 1 < args.Length) ok &= int.TryParse(args[++i], out profileId);
            else if (args[i] == "--ab") useAssetBundle = true;
        }
        if (args.Length < 1 || !ok) {
            Console.WriteLine("usage: example DATA [--profile N] [--ab]");
            return 1;
        }

        Host.realTime = true;
        Scene.Build(args[0], profileId, useAssetBundle);
        Host.Run(1);

        string line;
        while ((line = Console.ReadLine()) != null) {
            var cmd = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (cmd.Length == 0) continue;
            Console.WriteLine("> " + line.Trim());
            switch (cmd[0]) {
            case "run" when float.TryParse(cmd.Length > 1 ? cmd[1] : "1", out float secs):
                Host.Run(secs);
                break;
            case "key" when cmd.Length > 1 && Enum.TryParse(cmd[1], out KeyCode key):
                Input.PressKey(key);
                Host.Run(0.1f);
                break;
            case "click" when cmd.Length > 1:
            case "send" when cmd.Length > 2:
                var go = Scene.Find(cmd[1]);
                if (go == null) {
                    Console.WriteLine("no GameObject at " + cmd[1]);
                    break;
                }
                go.SendMessage(cmd[0] == "click" ? "OnClick" : cmd[2], SendMessageOptions.DontRequireReceiver);
                Host.Run(0.1f);
                break;
            case "quit":
                line = null;
                break;
            default:
                Console.WriteLine("commands: run N | key KEYCODE | click PATH | send PATH METHOD | quit");
                break;
            }
            if (line == null) break;
        }
        // The player quits and takes the scripts' worker threads with it.
        Environment.Exit(0);
        return 0;
    }
}
