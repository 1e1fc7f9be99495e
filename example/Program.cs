using System;

// Plays Unity's part: builds the scene that is named in code, runs it with UnityEngine.Host
// and prints what the scripts did.
static class Program
{
    static int Main(string[] args)
    {
        string scene = args.Length > 0 ? args[0] : "";
        string[] rest = args.Length > 1 ? args[1..] : new string[0];

        switch (scene)
        {
            case "vectorfield": TalvaRenScenes.VectorFieldScene(rest); break;
            case "fm": BluntScenes.FmScene(rest); break;
            case "image": BluntScenes.ImageScene(rest); break;
            case "music": BluntScenes.MusicScene(rest); break;
            case "server": ServerScenes.ServerScene(rest); break;
            case "speed": ServerScenes.SpeedScene(rest); break;
            default:
                Console.WriteLine("usage: dotnet run --project example -- <scene> [args]");
                Console.WriteLine("scenes: vectorfield [file], fm [out.wav], image [out.wav], music [out.wav], server <deviceID>, speed");
                return 1;
        }
        return 0;
    }
}
