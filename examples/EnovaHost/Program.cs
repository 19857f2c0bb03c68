namespace EnovaHost;

public static class Program
{
    /// <summary>
    /// Runs the commands given, separated by a lone "+", then prints what the jobs change.
    /// </summary>
    public static int Main(string[] args)
    {
        var host = new Host();
        var command = new List<string>();
        foreach (var arg in args.Append("+"))
        {
            if (arg != "+")
            {
                command.Add(arg);
                continue;
            }
            if (command.Count > 0)
                host.Execute([.. command]);
            command.Clear();
        }
        host.Dump();
        return 0;
    }
}
