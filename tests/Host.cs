using BepInEx.Unity.IL2CPP;
using CitizenContact;
using HarmonyLib;
using Xunit;

// The plug-in and the game's state are static: tests run one at a time, on one loaded plug-in.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The plug-in loaded once, as BepInEx loads it, and a new game for each test.</summary>
internal static class Host
{
    private static readonly StringWriter Log = new();

    static Host()
    {
        Console.SetOut(Log);
        IL2CPPChainloader.LoadPlugins(typeof(Plugin).Assembly);
        new Harmony("tests").PatchAll(typeof(Host).Assembly);
    }

    /// <summary>What the plug-in logged since the last new game.</summary>
    public static string Logged => Log.ToString();

    public static City NewGame(bool debugLogging = false)
    {
        Log.GetStringBuilder().Clear();
        Plugin.Cfg.DebugLogging.Value = debugLogging;
        return City.NewGame();
    }
}

/// <summary>Counts the game's hang-ups.</summary>
[HarmonyPatch(typeof(TelephoneController.PhoneCall), nameof(TelephoneController.PhoneCall.EndCall))]
internal static class HangUps
{
    public static int Count;

    public static void Prefix() => Count++;
}
