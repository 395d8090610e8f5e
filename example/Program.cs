using System;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// The start: makes the scene, signs in with the login and password given and enters the first
/// exhibition, as the missing login screen would, then runs the player loop until standard input
/// closes. The log goes to the console.
/// </summary>
internal static class Program
{
    private static int Main(string[] args)
    {
        if (args.Length != 2)
        {
            Console.Error.WriteLine("Usage: dotnet run --project example -- <login> <password>");
            return 2;
        }

        ExhibitionBehaviour exhibition = ExampleScene.Build();
        LanrolinCloudProvider cloud = LanrolinApplication.Instance.CloudProvider;
        (bool signedIn, string error) = EngineHost.RunUntil(cloud.TryInitialize(args[0], args[1]));
        if (!signedIn)
        {
            Debug.LogError("Sign-in failed: " + error);
            return 1;
        }

        // The first as the data file lists them, so that every user meets in the same one.
        ExhibitionData first = cloud.AvaliableExhibitions.OrderBy(e => e.Id).First();
        foreach (Zone zone in ExampleScene.AddZones(first))
        {
            ExampleScene.AddStandContents(zone);
        }
        EngineHost.Frame();
        EngineHost.RunUntil(exhibition.EnterExhibition(first.Id), 120f);
        Debug.Log($"In exhibition {first.Id} as {cloud.LocalUserProfile.DisplayName}; closing standard input leaves.");

        Task input = Task.Run(() =>
        {
            while (Console.ReadLine() != null)
            {
            }
        });
        EngineHost.RunUntil(input, float.PositiveInfinity);
        // A kick has left already.
        if (exhibition.LocalVisitor != null)
        {
            EngineHost.RunUntil(exhibition.LeaveExhibition(), 30f);
        }
        // Quitting tells the scripts, then destroys the scene, which closes the broker's connection.
        EngineHost.Quit();
        return 0;
    }
}
