// Does the engine's part: starts the game's first scene on the engine stand-in.
using System;

public static class Program
{
	public static int Main(string[] args)
	{
		Console.WriteLine("The start is filled in by the start issue.");
		return 0;
	}
}
