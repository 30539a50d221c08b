// The example host: runs the commands in the file given, or on standard input, one a line.
using System.Collections.Generic;
using System.IO;

public static class Program
{
    public static void Main(string[] args)
    {
        IEnumerable<string> lines = args.Length > 0 ? File.ReadLines(args[0]) : ReadStandardInput();
        using var host = new Host(System.Console.Out);
        host.Start();
        foreach (string line in lines) host.Run(line);
    }

    private static IEnumerable<string> ReadStandardInput()
    {
        for (string line; (line = System.Console.In.ReadLine()) != null;) yield return line;
    }
}
