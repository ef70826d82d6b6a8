using UnityEngine;

/// <summary>
/// Starts the game in the console host and reads its commands, one a line, from standard input.
/// </summary>
public static class Program
{
	public static void Main()
	{
		Host host = new Host();
		System.Console.WriteLine("Beach volleyball, console host. " + Host.COMMANDS);
		string line;
		while (!Application.quitRequested && (line = System.Console.ReadLine()) != null)
		{
			System.Console.Write("> " + line + "\n" + host.Run(line));
		}
		if (Application.quitRequested)
		{
			System.Console.WriteLine("The game has quit.");
		}
	}
}
