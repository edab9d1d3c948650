using System;
using System.Collections.Generic;

using BepInEx.Core.Logging.Interpolation;

using UnityEngine;

using SOD.Common.Helpers;
using SOD.Common.Helpers.DialogObjects;
using static SOD.Common.Lib;

using Il2CppInterop.Runtime;

namespace CitizenContact;

/// <summary>
/// OnlyIfThere: the place is used only while the player stands at that address.
/// </summary>
public readonly record struct PhonePlace(NewAddress Address, string Name, bool OnlyIfThere = false);

/// <summary>
/// State of one call. Answered may be set by the greeting or by Tick. Missed is set only for calls
/// that were not answered. Over becomes true once tracking stops.
/// </summary>
public sealed class Call
{
    internal TelephoneController.PhoneCall Game;
    internal Func<Call, string> Answer;
    internal Action<Call> OnAnswered, OnMissed;
    /// <summary>
    /// Game time, in hours. Ringing 0.1 h from gameTime 10.0 gives 10.0 + 0.1 + 0.25 = 10.35.
    /// </summary>
    internal float GiveUpAt;
    public Human Caller { get; internal set; }
    public bool Answered { get; internal set; }
    public bool Over { get; internal set; }
    public string Missed { get; internal set; }
    public string Where { get; internal set; } = "";
    public string Label { get; internal set; } = "";
}

/// <summary>
///     Any NPC can ring the player, on any phone.
///
///     SOD's TelephoneController does the ringing, the answering and the line
///     state, but nothing watches a call through to its end. So this type
///     keeps track of the call:
///
///         Ring()      start the call with the greeting dialog as its script
///                     and keep a record of it
///         Tick()      notice the pickup, and give up on a call nobody
///                     answers, with a reason
///         AddLostCallAnswer()
///                     what to say when the player picks up a call nobody
///                     remembers making
///
///     The greeting ("Hello?") is forced to succeed by a Harmony prefix,
///     which also puts the caller's answer in place.
/// </summary>
public static partial class Phone
{
    /// <summary>Answers to a call nobody remembers making, tried in order.</summary>
    private static readonly List<Func<string>> OrphanAnswers = [];

    private static DialogObject _greeting;
    private static Call _current;

    public static bool Busy => _current != null;

    internal static void Install()
    {
        // A single greeting serves every call. SetAnswer rewrites the text of its only response
        // for each pickup.
        _greeting = Dialogs.Builder("cc_phone_greeting")
            .SetText("Hello?")
            .SetDialogLogic(new NeverShown())
            .AddResponse("...", true, true)
            .CreateAndRegister();

        // A call left over from the previous session would keep Busy true and be ticked against
        // old game objects.
        SaveGame.OnAfterLoad += (_, _) => _current = null;
        SaveGame.OnAfterNewGame += (_, _) => _current = null;
    }

    public static void AddLostCallAnswer(Func<string> answer)
    {
        OrphanAnswers.Add(answer);
    }

    /// <summary>
    ///     Ring the player now. Never throws.
    ///
    ///     Returns null, and logs why, when the call cannot happen:
    ///     <list type="bullet">
    ///         <item>no phone system yet</item>
    ///         <item>a call is already ringing, or the player is already on the phone</item>
    ///         <item>no <c>places</c> entry has a free phone</item>
    ///     </list>
    ///
    ///     <para><paramref name="places"/>: where the player might answer. A place the player
    ///     is at wins; otherwise the first place with a free phone, skipping places marked
    ///     <c>OnlyIfThere</c>.</para>
    ///
    ///     <para><paramref name="ringHours"/>: in-game hours the phone rings, at least 0.02.</para>
    ///
    ///     <para><paramref name="from"/>: the phone the call rings out of; by default one is
    ///     picked for the caller.</para>
    /// </summary>
    public static Call Ring(Human caller, IEnumerable<PhonePlace> places,
        Func<Call, string> answer, string label,
        Action<Call> onAnswered = null, Action<Call> onMissed = null,
        float ringHours = 0.1f, Telephone from = null)
    {
        try
        {
            var player = Player.Instance;
            var calls = TelephoneController.Instance;
            if (caller == null || player == null || calls == null || _greeting?.Preset == null)
                return Fail(label, "no phone system yet");
            // Only one call is tracked at a time.
            if (_current != null)
                return Fail(label, $"{_current.Caller.GetCitizenName()} is already ringing");
            if (player.activeCall != null && player.activeCall.state != TelephoneController.CallState.ended)
                return Fail(label, "you're on the phone");

            var to = PlayerPhone(player, places, out var where);
            if (to == null) return Fail(label, "no phone where they know to find you");

            from ??= CallerPhone(caller, to);
            // Compares the native objects, since two managed wrappers of one phone need not be the
            // same reference. A phone never calls itself.
            if (from == null || from.Pointer == to.Pointer) return Fail(label, "no phone to call from");

            var source = new TelephoneController.CallSource(TelephoneController.CallType.startScript, _greeting.Preset);
            // A zero or negative ringHours becomes 0.02.
            var hours = Mathf.Max(0.02f, ringHours);
            var game = calls.CreateNewCall(from, to, caller, player, source, hours, true);
            if (game == null) return Fail(label, "the game refused the call");

            _current = new Call
            {
                Caller = caller,
                Where = where,
                Label = label,
                Game = game,
                Answer = answer,
                OnAnswered = onAnswered,
                OnMissed = onMissed,
                GiveUpAt = SessionData.Instance.gameTime + hours + 0.25f,
            };
            Plugin.Log.LogInfo($"[phone] {caller.GetCitizenName()} is ringing you at {where} ({label})");
            return _current;
        }
        catch (Exception e)
        {
            Plugin.Log.LogWarning($"[phone] could not ring you ({label}): {e.Message}");
            // Drops any record made before the throw, so Busy does not stay true.
            _current = null;
            return null;
        }
    }

    /// <summary>Home, then the hotel rooms you are renting.</summary>
    public static List<PhonePlace> KnownPlaces()
    {
        var places = new List<PhonePlace>();
        var player = Player.Instance;
        if (player == null) return places;

        if (player.home != null) places.Add(new PhonePlace(player.home, "home"));
        foreach (var room in RentedRooms(player)) places.Add(new PhonePlace(room, "hotel room"));
        return places;
    }

    public static Telephone FreePhoneAt(NewGameLocation location)
    {
        if (location?.telephones == null) return null;
        // A phone counts as free when it has a positive number and no active calls.
        foreach (var phone in location.telephones)
            if (phone != null && phone.number > 0 && (phone.activeCall == null || phone.activeCall.Count == 0))
                return phone;
        return null;
    }

    private static Call Fail(string label, string why)
    {
        if (Plugin.Cfg.DebugLogging.Value)
            Plugin.Log.LogInfo($"[phone] no call ({label}): {why}");
        return null;
    }

    private static Telephone PlayerPhone(Player player, IEnumerable<PhonePlace> places, out string where)
    {
        where = "";
        // Copied because the places are walked twice; a lazy sequence would otherwise be evaluated
        // twice.
        var list = new List<PhonePlace>(places);
        // -1 when the player is not at an address.
        int amAt = player.currentGameLocation?.thisAsAddress?.id ?? -1;

        // First pass: a place the player is at wins, even one marked OnlyIfThere. The second pass
        // skips those. In both passes, list order breaks ties.
        foreach (var place in list)
            if (place.Address != null && place.Address.id == amAt && FreePhoneAt(place.Address) is { } here)
            {
                where = place.Name;
                return here;
            }
        foreach (var place in list)
            if (place.Address != null && !place.OnlyIfThere && FreePhoneAt(place.Address) is { } there)
            {
                where = place.Name;
                return there;
            }
        return null;
    }

    /// <summary>A free phone where the caller is now, else at their home; never the one being called.</summary>
    private static Telephone CallerPhone(Human caller, Telephone to)
    {
        foreach (var place in new[] { caller.currentGameLocation, caller.home })
            if (FreePhoneAt(place) is { } phone && phone.Pointer != to.Pointer)
                return phone;
        return null;
    }

    private static List<NewAddress> RentedRooms(Player player)
    {
        var rooms = new List<NewAddress>();
        var guests = GameplayController.Instance?.hotelGuests;
        var map = CityData.Instance?.addressDictionary;
        if (guests == null || map == null) return rooms;

        // Guest entries are matched to the player by humanID. An entry whose address is not in the
        // map is skipped.
        foreach (var guest in guests)
            if (guest != null && guest.humanID == player.humanID && map.TryGetValue(guest.addID, out var room) && room != null)
                rooms.Add(room);
        return rooms;
    }

    private static void OnGreeting()
    {
        var pending = _current;
        // No tracked call, for example after a load cleared it. The first non-empty answer wins.
        // One that throws is logged and the next is tried. If none gives text, the default is
        // used.
        if (pending == null)
        {
            var sorry = "Sorry, wrong number.";
            foreach (var answer in OrphanAnswers)
                try
                {
                    var text = answer();
                    if (!string.IsNullOrEmpty(text))
                    {
                        sorry = text;
                        break;
                    }
                }
                catch (Exception e)
                {
                    Plugin.Log.LogWarning($"[phone] lost call answer: {e.Message}");
                }

            SetAnswer(sorry);
            Plugin.Log.LogInfo("[phone] you picked up a call nobody remembers");
            return;
        }

        // Set before Answer runs, so Tick never fires OnAnswered a second time, even if Answer
        // throws. If Tick has already counted the call as answered, OnAnswered is not fired again.
        bool seen = pending.Answered;
        pending.Answered = true;
        string said;
        try
        {
            said = pending.Answer(pending);
        }
        catch (Exception e)
        {
            Plugin.Log.LogError($"[phone] {pending.Label}: answer failed: {e}");
            said = "";
        }
        SetAnswer(string.IsNullOrWhiteSpace(said) ? "Sorry, wrong number." : said);
        Plugin.Log.LogInfo($"[phone] you picked up at {pending.Where} ({pending.Label})");
        if (!seen) Notify(pending.OnAnswered, pending);
    }

    private static void SetAnswer(string text)
    {
        // The text must be written before the dialog is delivered, which is why this runs from the
        // prefix.
        if (_greeting == null || _greeting.Responses.Count == 0) return;
        DdsStrings.AddOrUpdate("dds.blocks", _greeting.Responses[0].BlockId, text);
    }

    private static void Notify(Action<Call> handler, Call call)
    {
        if (handler == null) return;
        try { handler(call); } catch (Exception e)
        { Plugin.Log.LogError($"[phone] {call.Label}: callback failed: {e}"); }
    }

    internal static void Tick()
    {
        var call = _current;
        if (call == null) return;
        try
        {
            var state = call.Game.state;

            // The call is talking with the player on the line: count it as
            // answered even if the greeting never ran.
            if (!call.Answered && state == TelephoneController.CallState.talking &&
                call.Game.recevierNS != null && call.Game.recevierNS.isPlayer)
            {
                call.Answered = true;
                Notify(call.OnAnswered, call);
            }

            // A call in the talking state is never cut off by the timeout, even if someone other
            // than the player picked up.
            bool giveUp = !call.Answered && state != TelephoneController.CallState.talking &&
                          SessionData.Instance.gameTime > call.GiveUpAt;
            if (state != TelephoneController.CallState.ended && !giveUp) return;

            // Cleared before the callbacks, so an OnMissed handler can Ring again without being
            // refused as busy.
            _current = null;
            call.Over = true;

            // A call that has already ended needs no hanging up.
            if (giveUp && state != TelephoneController.CallState.ended)
                try { call.Game.EndCall(); }
                catch (Exception e) { Plugin.Log.LogWarning($"[phone] could not hang up: {e.Message}"); }
            // OnAnswered has already fired, either from OnGreeting or from the step above.
            if (call.Answered) return;

            // When a citizen other than the player answered, the reason names them.
            call.Missed = call.Game.recevierNS != null && !call.Game.recevierNS.isPlayer
                ? $"{call.Game.recevierNS.GetCitizenName()} picked up instead"
                : "nobody picked up";
            Plugin.Log.LogInfo($"[phone] {call.Caller.GetCitizenName()}'s call to {call.Where} ended: {call.Missed} ({call.Label})");
            Notify(call.OnMissed, call);
        }
        catch (Exception e)
        {
            Plugin.Log.LogWarning($"[phone] tick: {e.Message}");
            // On any error the call is dropped. If it was unanswered, it is hung up and reported
            // as missed.
            _current = null;
            call.Over = true;
            if (call.Answered) return;
            try { call.Game.EndCall(); } catch { /* ignore */ }
            call.Missed = "lost track of the call";
            Notify(call.OnMissed, call);
        }
    }
    
    // ---- the greeting line ------------------------------------------------

    /// <summary>Never offered in conversation, and always succeeds.</summary>
    private sealed class NeverShown : IDialogLogic
    {
        /// <summary>
        /// Keeps the greeting out of ordinary conversation, so it is only reached as a call's
        /// script.
        /// </summary>
        public bool IsDialogShown(DialogPreset preset, Citizen saysTo, SideJob jobRef) => false;

        public DialogController.ForceSuccess ShouldDialogSucceedOverride(DialogController instance,
            EvidenceWitness.DialogOption dialog, Citizen saysTo, NewNode where, Actor saidBy) =>
            DialogController.ForceSuccess.success;

        public void OnDialogExecute(DialogController instance, Citizen saysTo, Interactable saysToInteractable,
            NewNode where, Actor saidBy, bool success, NewRoom roomRef, SideJob jobRef)
        {
        }
    }

    /// <summary>
    ///     Forces the greeting dialog to succeed and puts the caller's answer
    ///     in place before it is delivered.
    /// </summary>
    [HarmonyLib.HarmonyPatch(typeof(DialogController), nameof(DialogController.ExecuteDialog))]
    internal static class Guard
    {
        /// <summary>
        /// Runs before other prefixes on ExecuteDialog, so success is forced and the answer text is
        /// in place first.
        /// </summary>
        [HarmonyLib.HarmonyPrefix]
        [HarmonyLib.HarmonyPriority(HarmonyLib.Priority.First)]
        public static void Prefix(EvidenceWitness.DialogOption dialog, ref DialogController.ForceSuccess forceSuccess)
        {
            try
            {
                var presetName = dialog?.preset?.name;
                // The greeting is recognised by its preset name.
                if (presetName == null || Phone._greeting?.Preset == null ||
                    presetName != Phone._greeting.Preset.name) return;
                forceSuccess = DialogController.ForceSuccess.success;
                Phone.OnGreeting();
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning($"[phone] dialog guard: {e.Message}");
            }
        }
    }
}
