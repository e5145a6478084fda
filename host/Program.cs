using System;

// The start: plays the Unity player's part for the game, reading one command a line from standard input.
public static class Program
{
    public static void Main()
    {
        Host.Start();
        string line;
        while ((line = Console.ReadLine()) != null) Host.Run(line, true);
    }
}
