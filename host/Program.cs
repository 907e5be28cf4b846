using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Plays Unity's part: builds and loads the scene, then runs frames as the commands on standard
/// input ask, printing the game's log as it goes.
/// </summary>
public static class Program {

    public static void Main() {
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Screen.SetResolution(720, 1280, false);
        Commands commands = new Commands(SceneBuilder.Build());
        Commands.Frames(5);
        Console.WriteLine(Commands.Usage);
        string line;
        while ((line = Console.ReadLine()) != null) {
            if (line.Trim().Length == 0)
                continue;
            Console.WriteLine("> " + line);
            try {
                if (!commands.Execute(line))
                    return;
            } catch (Exception e) {
                Console.WriteLine("Error: " + e);
            }
        }
        Engine.Quit();
    }
}
