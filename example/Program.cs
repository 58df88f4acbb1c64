using System;
using System.IO;

// The start: `dotnet run --project example -- [--scene Menu|Game|Tutorial] [--mode Endless|Scavenger] [--seed N] [--data DIR]`,
// then one typed command a line (see README.md); after each, one state line.
public static class Program
{
  public static void Main(string[] args)
  {
    string scene = "Menu";
    GameModeType mode = GameModeType.Endless;
    int seed = Environment.TickCount;
    string data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".slingshot-park");

    for (int i = 0; i + 1 < args.Length; i += 2)
    {
      switch (args[i])
      {
        case "--scene": scene = args[i + 1]; break;
        case "--mode": mode = Enum.Parse<GameModeType>(args[i + 1], true); break;
        case "--seed": seed = int.Parse(args[i + 1]); break;
        case "--data": data = args[i + 1]; break;
        default: Console.Error.WriteLine("unknown option " + args[i]); return;
      }
    }

    Directory.CreateDirectory(data);
    Host host = new Host(scene, mode, seed, data);
    Console.WriteLine(host.StateLine());

    string line;
    while (!host.Quit && (line = Console.ReadLine()) != null)
    {
      if (line.Trim() == "quit")
        break;
      Console.WriteLine(host.Execute(line));
    }
  }
}
