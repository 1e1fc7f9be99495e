/*
 * Dispatches on the first command-line argument to one scene method and hands that method the
 * remaining arguments. An unknown or missing name prints usage and exits with 1, and a finished
 * scene exits with 0.
 */
using System;

// Plays Unity's part: builds the scene that is named in code, runs it with UnityEngine.Host
// and prints what the scripts did.
static class Program
{
    static int Main(string[] args)
    {
        // No arguments gives the empty name, which falls to the usage branch.
        string scene = args.Length > 0 ? args[0] : "";
        // args[1..] copies from the second element on, so each scene sees its own arguments from
        // index 0; "fm out.wav" passes { "out.wav" }.
        string[] rest = args.Length > 1 ? args[1..] : new string[0];

        switch (scene)
        {
            case "vectorfield": TalvaRenScenes.VectorFieldScene(rest); break;
            case "fm": BluntScenes.FmScene(rest); break;
            case "image": BluntScenes.ImageScene(rest); break;
            case "music": BluntScenes.MusicScene(rest); break;
            case "planet": SceneScripts.Planet(rest); break;
            case "chain": SceneScripts.Chain(rest); break;
            case "hexgrid": SceneScripts.HexGrid(rest); break;
            case "draw": SceneScripts.Draw(rest); break;
            case "levels": SceneScripts.LevelScene(rest); break;
            case "motion": SceneScripts.Motion(rest); break;
            case "server": ServerScenes.ServerScene(rest); break;
            case "speed": ServerScenes.SpeedScene(rest); break;
            default:
                Console.WriteLine("usage: dotnet run --project example -- <scene> [args]");
                Console.WriteLine("scenes: vectorfield [file], fm [out.wav], image [out.wav], music [out.wav], planet [seed], chain [count],");
                Console.WriteLine("  hexgrid, draw, levels, motion (LASP_INPUT=file.wav for the audio level), server <deviceID>, speed");
                return 1;
        }
        return 0;
    }
}
