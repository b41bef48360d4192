// Stand-in for the account/game/patch server: the program. Usage: server PORT FOLDER; runs until killed.
using System;
using System.Threading;

static class Program {
    public static int Main(string[] args) {
        if (args.Length < 2) {
            Console.Error.WriteLine("usage: server PORT FOLDER");
            return 2;
        }
        var s = StubServer.Start(int.Parse(args[0]), args[1]);
        Console.WriteLine("server on " + s.Url + " serving " + s.Folder);
        Thread.Sleep(Timeout.Infinite);
        return 0;
    }
}
