using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using BepInEx.Unity.IL2CPP;
using HarmonyLib;

namespace CitizenContact;

/// <summary>
///     The plug-in BepInEx loads. It binds the settings, installs Approach and Phone, and patches
///     in the phone's dialog guard and the frame tick that moves both on.
/// </summary>
[BepInPlugin(Guid, "CitizenContact", "1.0.0")]
public class Plugin : BasePlugin
{
    public const string Guid = "citizencontact";

    internal static new ManualLogSource Log;
    internal static Settings Cfg;

    public override void Load()
    {
        Log = base.Log;
        Cfg = new Settings(Config);
        Approach.Install();
        Phone.Install();
        new Harmony(Guid).PatchAll();
    }

    internal sealed class Settings
    {
        /// <summary>Logs why a visit or a call could not be made, and other small steps.</summary>
        public readonly ConfigEntry<bool> DebugLogging;

        public Settings(ConfigFile config) =>
            DebugLogging = config.Bind("Debug", "DebugLogging", false, "Log why a visit or a call could not be made.");
    }

    /// <summary>Every game frame, after the game's own work, the visit and the call move on.</summary>
    [HarmonyPatch(typeof(SessionData), nameof(SessionData.Update))]
    internal static class Frame
    {
        [HarmonyPostfix]
        public static void Postfix()
        {
            Approach.Tick();
            Phone.Tick();
        }
    }
}
