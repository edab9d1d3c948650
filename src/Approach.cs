namespace CitizenContact
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using BepInEx.Core.Logging.Interpolation;
    using SOD.Common;
    using UnityEngine;

    /// <summary>
    /// One citizen's walk over to the player, and how it went.
    /// </summary>
    public sealed class Visit
    {
        /// <summary>
        /// GiveUpAt is on the SessionData gameTime clock, while SpeakAt, CheckSpeechAt and
        /// LingerUntil below are on Time.unscaledTime.
        /// </summary>
        internal int Priority;
        internal bool Run;
        internal float Linger;
        internal float GiveUpAt;
        internal NewAIGoal Goal;
        internal nint SentTo;
        internal nint SentKey;
        internal int Lost;
        internal Action<Visit> OnTalk;
        internal Action<Visit> OnGaveUp;

        /// <summary>
        /// The citizen sent to speak to the player.
        /// </summary>
        public Human Who { get; internal set; }

        /// <summary>
        /// Whether they have stopped and begun the conversation.
        /// </summary>
        public bool Talking { get; internal set; }

        /// <summary>
        /// Whether the visit has ended one way or another.
        /// </summary>
        public bool Over { get; internal set; }

        /// <summary>
        /// Why they gave up, when they were called off before talking.
        /// </summary>
        /// <remarks>
        /// Null when they got as far as talking.
        /// </remarks>
        public string GaveUp { get; internal set; }

        /// <summary>
        /// Who sent them and why - kept for the log.
        /// </summary>
        public string Label { get; internal set; } = "";

        internal string Opening = "";
        internal bool Talk = true;
        internal float Reach = Approach.ReachRadius;
        /// <summary>
        /// For these three, -1 means nothing is scheduled. Every check tests for &gt;= 0 before
        /// comparing with the clock.
        /// </summary>
        internal float SpeakAt = -1f;
        internal float CheckSpeechAt = -1f;
        internal float LingerUntil = -1f;
    }

    /// <summary>
    /// Sends a citizen walking to the player and starts them talking once they arrive.
    /// </summary>
    /// <remarks>
    /// <para><strong>How it is done</strong></para>
    /// <para>
    ///   They are given a goal cloned from the city's enforcer-response goal, with its combat
    ///   poses, alarm and light rules switched off, so their own pathfinding does the walking.
    /// </para>
    /// <para>
    ///   Once they are level with the player and nothing stands in the way, they start the stock
    ///   conversation, and after a short pause say their opening line.
    /// </para>
    /// <para><strong>Only one visit at a time</strong></para>
    /// <para>
    ///   A second citizen wanting to talk is turned away until the first has done, given up or
    ///   been called off.
    /// </para>
    /// </remarks>
    public static partial class Approach
    {
        private const string GoalName = "CitizenContactApproach";

        /// <summary>
        /// How close to the player counts as arrived when nothing was asked for, in metres.
        /// </summary>
        internal const float ReachRadius = 3f;

        /// <summary>
        /// How far apart in height someone may be and still count as having drawn level.
        /// </summary>
        private const float ReachHeight = 2.5f;

        /// <summary>
        /// How close they must be, on the level, for their goal to be dropped while they linger -
        /// see <see cref="Arrive"/>.
        /// </summary>
        private const float LingerGap = 1.6f;

        /// <summary>
        /// How long the player has to be still before they may be spoken to.
        /// </summary>
        private const float SpeakAfterCalm = 1.5f;

        private static Visit _current;

        /// <summary>
        /// The approach goal, made once and reused for every visit.
        /// </summary>
        private static AIGoalPreset _preset;
        private static bool _presetFailed;

        /// <summary>
        /// Whether a visit is under way - a second one waits.
        /// </summary>
        public static bool Busy => _current != null;

        internal static void Install()
        {
            // Loading a save goes through Cancel, so a visit that hasn't reached the talking stage
            // reports "loading a save" to its OnGaveUp.
            Lib.SaveGame.OnBeforeLoad += (_, _) => Cancel("loading a save");
            // A new game drops the visit outright. Its goal is not removed, OnGaveUp is not called
            // and Over stays false.
            Lib.SaveGame.OnAfterNewGame += (_, _) => _current = null;
        }

        /// <summary>
        /// Whether this citizen has stopped and is talking to the player now.
        /// </summary>
        public static bool CameToTalk(Human who)
        {
            // Only true from the moment the conversation has begun. A citizen still walking over
            // or lingering doesn't count.
            return who != null
                   && _current is { Talking: true }
                   && _current.Who.humanID == who.humanID;
        }

        /// <summary>
        /// Sends a citizen to come and talk to the player, without saying why.
        /// </summary>
        /// <param name="who">The citizen to send.</param>
        /// <param name="opening">What they say once they have started talking - or nothing to only turn up.</param>
        /// <param name="label">Who sent them and why, for the log.</param>
        /// <param name="onTalk">Called once they have stopped and begun talking to you, or arrived.</param>
        /// <param name="onGaveUp">Called when they have been recalled before reaching you.</param>
        /// <param name="giveUpHours">Game hours to keep trying before giving up.</param>
        /// <param name="priority">The goal's priority.</param>
        /// <param name="run">Whether to run.</param>
        /// <param name="talk">Whether to stop and talk once there.</param>
        /// <param name="reach">How close they have to get before counting as arrived, in metres.</param>
        /// <param name="lingerSeconds">How long to stay near the player after arriving without talking.</param>
        /// <returns>The visit, or null when nobody could be sent.</returns>
        public static Visit Start(Human who, string opening, string label, Action<Visit> onTalk = null,
            Action<Visit> onGaveUp = null, float giveUpHours = 2f, int priority = 10, bool run = false,
            bool talk = true, float reach = ReachRadius, float lingerSeconds = 0f)
        {
            try
            {
                if (who?.ai == null || who.isPlayer)
                {
                    return Fail(label, "nobody to send");
                }

                // Only one visit at a time, and this includes one that is still lingering after
                // arriving.
                if (_current != null)
                {
                    return Fail(label, $"{_current.Who.GetCitizenName()} is already on the way");
                }

                if (who.isDead || who.isAsleep || who.ai.ko)
                {
                    return Fail(label, $"{who.GetCitizenName()} can't come now");
                }

                if (Preset() == null)
                {
                    return Fail(label, "no goal to send them with");
                }

                // Values are clamped. Reach is at least 1 m, linger is never negative, and the
                // time allowed is at least 0.1 game hours. For example, giveUpHours 0 at gameTime
                // 10.0 gives GiveUpAt 10.1.
                _current = new Visit
                {
                    Who = who,
                    Label = label,
                    Opening = opening,
                    Priority = priority,
                    Run = run,
                    Talk = talk,
                    Reach = Mathf.Max(1f, reach),
                    Linger = Mathf.Max(0f, lingerSeconds),
                    GiveUpAt = SessionData.Instance.gameTime + Mathf.Max(0.1f, giveUpHours),
                    OnTalk = onTalk,
                    OnGaveUp = onGaveUp
                };

                Plugin.Log.LogInfo(
                    $"[approach] {who.GetCitizenName()} is coming to talk to you ({label})");
                return _current;
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning(
                    $"[approach] could not send {who?.GetCitizenName()} ({label}): {e.Message}");
                // A visit that failed halfway must not stay current, or Busy would turn every
                // later visit away.
                _current = null;
                return null;
            }
        }

        /// <summary>
        /// Calls one visit off, leaving any other under way alone.
        /// </summary>
        public static void Cancel(Visit visit, string why = "called off")
        {
            // A caller holding an old Visit can't call off a newer one that has taken its place.
            if (!ReferenceEquals(_current, visit))
            {
                return;
            }

            Cancel(why);
        }

        /// <summary>
        /// Calls the visit off - they stop without speaking.
        /// </summary>
        private static void Cancel(string why)
        {
            Visit visit = _current;
            if (visit == null)
            {
                return;
            }

            // _current is cleared before the goal is dropped or anyone is told, so an OnGaveUp
            // handler may start a new visit straight away.
            _current = null;
            DropGoal(visit);

            // Visits already over are not reported twice. This covers a lingering visit, which
            // Arrive marked over and has already reported through OnTalk.
            if (visit.Over)
            {
                return;
            }

            visit.Over = true;

            // A visit that reached the talking stage ends quietly. GaveUp stays null and OnGaveUp
            // is not called.
            if (visit.Talking)
            {
                return;
            }

            visit.GaveUp = why;
            Plugin.Log.LogInfo(
                $"[approach] {visit.Who.GetCitizenName()} isn't coming after all: {why} ({visit.Label})");
            Notify(visit.OnGaveUp, visit);
        }

        /// <summary>
        /// Logs that a visit could not be made and asks no-one to do anything.
        /// </summary>
        private static Visit Fail(string label, string why)
        {
            if (Plugin.Cfg.DebugLogging.Value)
            {
                Plugin.Log.LogInfo($"[approach] no visit ({label}): {why}");
            }

            return null;
        }

        /// <summary>
        /// Reports back to whatever sent them, but never lets a mod's own code take the game down
        /// with it.
        /// </summary>
        private static void Notify(Action<Visit> handler, Visit v)
        {
            if (handler == null)
            {
                return;
            }

            try
            {
                // An exception from the handler is logged and swallowed. Whatever state was set
                // before the call stays as it is.
                handler(v);
            }
            catch (Exception e)
            {
                Plugin.Log.LogError($"[approach] {v.Label}: callback failed: {e}");
            }
        }

        /// <summary>
        /// Called every game tick - steers an arriving citizen and starts the talk.
        /// </summary>
        internal static void Tick()
        {
            Visit visit = _current;
            if (visit == null)
            {
                return;
            }

            Human who = visit.Who;
            Player player = Player.Instance;
            if (player == null)
            {
                return;
            }

            // A lingering visit is no longer checked for knockout or timeout. Only death or the
            // linger time running out ends it, and neither calls anyone back.
            if (visit.LingerUntil >= 0f)
            {
                // Lingering after arriving: let go of them once close, and walk them back over
                // if the player has moved off.
                if (Time.unscaledTime < visit.LingerUntil && !who.isDead)
                {
                    // The two distances form a gap so they don't flip each tick. With reach 3 the
                    // goal is dropped inside 1.6 m and given again beyond 4 m. Between the two,
                    // nothing changes.
                    if (visit.Goal != null && Reached(who, player, LingerGap))
                    {
                        DropGoal(visit);
                    }
                    else if (visit.Goal == null && !Reached(who, player, visit.Reach + 1f))
                    {
                        KeepGoing(visit, player);
                    }
                    return;
                }

                DropGoal(visit);
                _current = null;
                return;
            }

            if (visit.Talking)
            {
                if (visit.SpeakAt >= 0f)
                {
                    // While the player is in a transition or passing time, the line is pushed back
                    // 1.5 s every tick. It is only said 1.5 s after they have settled.
                    if (player.transitionActive || player.spendingTimeMode)
                    {
                        // Wait until the player has settled again.
                        visit.SpeakAt = Time.unscaledTime + SpeakAfterCalm;
                    }
                }

                if (visit.SpeakAt >= 0f && Time.unscaledTime >= visit.SpeakAt)
                {
                    visit.SpeakAt = -1f;

                    // A Human that isn't a Citizen says nothing here, but the line is still logged
                    // and the speech check still scheduled.
                    if (who.TryCast<Citizen>() is { } citizen)
                    {
                        Lib.Dialogs.Speak(citizen, visit.Opening, false);
                    }

                    // One second later, what the speech controller is doing is written to the log.
                    visit.CheckSpeechAt = Time.unscaledTime + 1f;
                    Plugin.Log.LogInfo($"[approach] {who.GetCitizenName()} says: {visit.Opening}");
                }
                else if (visit.CheckSpeechAt >= 0f && Time.unscaledTime >= visit.CheckSpeechAt)
                {
                    visit.CheckSpeechAt = -1f;
                    Plugin.Log.LogInfo(
                        $"[approach] {who.GetCitizenName()} speech active {who.speechController?.speechActive}, " +
                        $"queue {who.speechController?.speechQueue?.Count ?? -1}");
                }

                // Once they are out of the conversation and no dialog is open, the visit is over.
                if (!who.inConversation)
                {
                    // The visit stays current while a dialog is open, even after the citizen has
                    // left the conversation.
                    if (InteractionController.Instance?.dialogMode != true)
                    {
                        _current = null;
                        visit.Over = true;
                        if (Plugin.Cfg.DebugLogging.Value)
                        {
                            Plugin.Log.LogInfo(
                                $"[approach] talk with {who.GetCitizenName()} over ({visit.Label})");
                        }
                    }
                }

                return;
            }

            // These call-offs only apply before talking starts. After that, only the end of the
            // conversation finishes the visit.
            if (who.isDead)
            {
                Cancel("died");
                return;
            }

            if (who.ai == null || who.ai.ko)
            {
                Cancel("knocked out");
                return;
            }

            if (SessionData.Instance.gameTime > visit.GiveUpAt)
            {
                Cancel("couldn't reach you in time");
                return;
            }

            // Reach is measured on the level, and only within the player's own building. Nearby on
            // another floor doesn't count.
            if (Reached(who, player, visit.Reach))
            {
                // Only turning up was asked for.
                if (!visit.Talk)
                {
                    Arrive(visit);
                    return;
                }

                // When talking isn't possible yet, no goal is given again. They stay where they
                // are and the give-up time keeps running.
                if (CanTalk(who, player))
                {
                    Talk(visit, player);
                }

                // Otherwise they wait close by until a conversation can start.
            }
            else
            {
                KeepGoing(visit, player);
            }
        }

        /// <summary>
        /// Keeps them walking to where the player is now, giving the goal again when it was lost or
        /// no longer leads there.
        /// </summary>
        private static void KeepGoing(Visit v, Player player)
        {
            NewGameLocation there = player.currentGameLocation;
            NewAIController ai = v.Who.ai;
            if (there == null || ai == null)
            {
                return;
            }

            // The AI ends a goal by itself now and then. It is counted and given again.
            if (v.Goal != null && !HasGoal(ai, v.Goal))
            {
                v.Goal = null;
                v.Lost++;
                if (Plugin.Cfg.DebugLogging.Value)
                {
                    Plugin.Log.LogInfo(
                        $"[approach] {v.Who.GetCitizenName()} lost the way ({v.Lost} times), sending again");
                }
            }

            if (v.Goal != null)
            {
                // Kept while it leads to where the player is, or while the player only passes
                // through the building it leads to.
                if (v.SentTo == there.Pointer || (IsTransient(there) && KeyOf(there) == v.SentKey))
                {
                    return;
                }

                DropGoal(v);
            }

            try
            {
                NewAIGoal goal = ai.CreateNewGoal(Preset(), there, player, v.Priority);
                if (v.Run)
                {
                    ForceRun(goal);
                }

                v.Goal = goal;
                v.SentTo = there.Pointer;
                v.SentKey = KeyOf(there);
                Plugin.Log.LogInfo($"[approach] {v.Who.GetCitizenName()} is heading for {there.name} ({v.Label})");
            }
            catch (Exception e)
            {
                // Tried again on a later tick.
                Plugin.Log.LogWarning($"[approach] {v.Who.GetCitizenName()} could not set off: {e.Message}");
            }
        }

        /// <summary>
        /// Whether they are in the player's building, within reach on the level and close in height.
        /// </summary>
        private static bool Reached(Human who, Player player, float reach)
        {
            // Buildings are compared by native pointer, since two interop wrappers may stand for
            // the same object. Both being outside any building counts as the same.
            bool sameBuilding = who.currentBuilding != null && player.currentBuilding != null
                ? who.currentBuilding.Pointer == player.currentBuilding.Pointer
                : who.currentBuilding == null && player.currentBuilding == null;
            if (!sameBuilding)
            {
                return false;
            }

            Vector3 there = who.transform.position;
            Vector3 here = player.transform.position;
            // The height difference must be under 2.5 m and the ground distance under reach. Both
            // limits are strict.
            return Mathf.Abs(there.y - here.y) < ReachHeight
                   && Vector2.Distance(new Vector2(there.x, there.z), new Vector2(here.x, here.z)) < reach;
        }

        /// <summary>
        /// Whether beginning a conversation now would be met the way any other would.
        /// </summary>
        private static bool CanTalk(Human who, Player player)
        {
            NewAIController ai = who.ai;
            // Every condition must hold on the same tick. Any one failing just means another try
            // on a later tick.
            return InteractionController.Instance?.dialogMode != true
                   && player.interactingWith == null
                   && !player.isHiding
                   && !player.transitionActive
                   && !player.playerKOInProgress
                   && !who.inConversation
                   && !who.isAsleep
                   && !who.isStunned
                   && ai != null
                   && !ai.inCombat
                   && !ai.inFleeState
                   && !ai.ko
                   && ai.reactionState == NewAIController.ReactionState.normal;
        }

        /// <summary>
        /// The citizen has come level with the player with nothing asked of them when they got there.
        /// </summary>
        /// <remarks>
        /// With a linger time they stay near the player until it runs out; otherwise the visit
        /// ends here.
        /// </remarks>
        private static void Arrive(Visit v)
        {
            // Over is set first, so a later Cancel during lingering only drops the goal and clears
            // _current. It tells no-one.
            v.Over = true;

            if (v.Linger > 0f)
            {
                // The visit stays current, and Busy stays true, until the linger time runs out in
                // Tick.
                v.LingerUntil = Time.unscaledTime + v.Linger;
            }
            else
            {
                DropGoal(v);
                _current = null;
            }

            // Where they ended up relative to the player, for the log.
            string placed = "";
            // The placement text is only for the log. Any failure here leaves it empty and doesn't
            // stop OnTalk below.
            try
            {
                Player player = Player.Instance;
                Vector3 at = v.Who.transform.position;
                Vector3 there = player.transform.position;
                bool sameRoom = v.Who.currentRoom != null && player.currentRoom != null
                                && v.Who.currentRoom.Pointer == player.currentRoom.Pointer;
                placed = $" at {Vector3.Distance(at, there):0.0} m ({(sameRoom ? "same room" : $"in {v.Who.currentRoom?.name ?? "?"}, you in {player.currentRoom?.name ?? "?"}")})";
            }
            catch
            {
            }

            Plugin.Log.LogInfo(
                $"[approach] {v.Who.GetCitizenName()} came up to you{placed} ({v.Label})" +
                (v.Linger > 0f ? $", stays {v.Linger:0}s" : ""));
            // OnTalk is called on arrival too, even though no conversation starts.
            Notify(v.OnTalk, v);
        }

        /// <summary>
        /// The citizen has stopped - begins the spoken visit.
        /// </summary>
        private static void Talk(Visit v, Player player)
        {
            Human who = v.Who;

            // Drop the walk and start the game's own conversation with them.
            DropGoal(v);

            try
            {
                who.ai.TalkTo(InteractionController.ConversationType.normal);

                // Either being in conversation or an open dialog counts as started.
                if (!who.inConversation)
                {
                    if (InteractionController.Instance?.dialogMode != true)
                    {
                        if (Plugin.Cfg.DebugLogging.Value)
                        {
                            Plugin.Log.LogInfo(
                                $"[approach] {who.GetCitizenName()} couldn't start talking yet");
                        }

                        return;
                    }
                }

                // Talking is only set once a conversation has taken hold. A failure above or an
                // exception below leaves the visit retrying on later ticks.
                v.Talking = true;

                // Held back to give the head-turn time to be visible before anything is said.
                if (!string.IsNullOrWhiteSpace(v.Opening))
                {
                    // With a blank opening SpeakAt stays -1, so nothing is said and the visit ends
                    // with the conversation.
                    v.SpeakAt = Time.unscaledTime + SpeakAfterCalm;
                }

                Plugin.Log.LogInfo($"[approach] {who.GetCitizenName()} came up to you ({v.Label})");
                Notify(v.OnTalk, v);
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning($"[approach] {who.GetCitizenName()} could not start talking: {e.Message}");
            }
        }

        /// <summary>
        /// The goal they are given: the city's own enforcer-response goal, quietened.
        /// </summary>
        /// <remarks>
        /// Made once from a copy of the enforcer response and reused; if making it fails, it is
        /// not tried again.
        /// </remarks>
        private static AIGoalPreset Preset()
        {
            if (_preset != null)
            {
                return _preset;
            }

            // Only an exception stops further tries. A missing enforcer response returns null
            // without setting the flag, so a later Start tries again.
            if (_presetFailed)
            {
                return null;
            }

            try
            {
                AIGoalPreset source = RoutineControls.Instance?.enforcerResponse;
                if (source == null)
                {
                    return null;
                }

                AIGoalPreset goal = UnityEngine.Object.Instantiate(source);
                goal.name = GoalName;
                goal.presetName = GoalName;
                // The goal is kept out of saves, and is marked so Unity's unused-asset unloading
                // doesn't destroy the clone while nothing in the scene refers to it.
                goal.disableSave = true;
                goal.forcePriorityUpdateOnCreation = true;
                goal.hideFlags = HideFlags.DontUnloadUnusedAsset;

                Peaceful(goal);

                _preset = goal;
                return goal;
            }
            catch (Exception e)
            {
                _presetFailed = true;
                Plugin.Log.LogError($"[approach] could not make the approach goal: {e}");
                return null;
            }
        }

        /// <summary>
        /// Strips a cloned enforcement goal of its weapon-drawing, alarm-raising and combat poses.
        /// </summary>
        private static void Peaceful(AIGoalPreset goal)
        {
            goal.overrideLightingBehaviour = false;
            goal.raiseAlarm = false;

            Il2CppSystem.Collections.Generic.List<AIGoalPreset.GoalActionSetup> flow = goal.actionsSetup;
            if (flow == null)
            {
                return;
            }

            List<string> names = new();
            Il2CppSystem.Collections.Generic.List<AIGoalPreset.GoalActionSetup>.Enumerator setups = flow.GetEnumerator();
            while (setups.MoveNext())
            {
                Il2CppSystem.Collections.Generic.List<AIActionPreset> actions = setups.Current?.actions;
                if (actions == null)
                {
                    continue;
                }

                for (int i = 0; i < actions.Count; i++)
                {
                    AIActionPreset original = actions[i];
                    if (original == null)
                    {
                        continue;
                    }

                    // Never edited in place: these are shared with the city's own goals.
                    AIActionPreset copy = UnityEngine.Object.Instantiate(original);
                    copy.name = original.name;
                    copy.hideFlags = HideFlags.DontUnloadUnusedAsset;
                    copy.useCombatPose = AIActionPreset.CombatPose.No;
                    copy.turnAllGamelocationLightsOff = false;
                    copy.overrideGoalLightRule = false;

                    // Any action whose name contains "Search", in any case, is pointed at
                    // ThisCitizen. The log records it as "-> player".
                    bool search = original.name.IndexOf("Search", StringComparison.OrdinalIgnoreCase) >= 0;
                    if (search)
                    {
                        copy.actionLocation = AIActionPreset.ActionLocation.ThisCitizen;
                    }

                    // The copy replaces the original in this goal's list. The original preset
                    // object is left unchanged.
                    actions[i] = copy;
                    names.Add(search ? $"{original.name} -> player" : original.name);
                }
            }

            Plugin.Log.LogInfo($"[approach] approach goal made peaceful: {string.Join(", ", names)}");
        }

        /// <summary>
        /// A key for a location: its building's pointer, or its own when it has no building.
        /// </summary>
        private static nint KeyOf(NewGameLocation loc)
        {
            // Every location in one building gets the same key. A location outside any building
            // keys on itself.
            return loc.building != null ? loc.building.Pointer : loc.Pointer;
        }

        /// <summary>
        /// Whether a room has nobody attached to it - passing through rather than home or work.
        /// </summary>
        private static bool IsTransient(NewGameLocation loc)
        {
            NewAddress address = loc?.thisAsAddress;
            // A room counts as transient only when it is an address with neither a residence nor a
            // company. Anything that isn't an address never counts.
            return address != null && address.residence == null && address.company == null;
        }

        /// <summary>
        /// Marks every action of a goal as forced.
        /// </summary>
        private static void ForceRun(NewAIGoal goal)
        {
            Il2CppSystem.Collections.Generic.List<NewAIAction> actions = goal.actions;
            if (actions == null)
            {
                return;
            }

            Il2CppSystem.Collections.Generic.List<NewAIAction>.Enumerator all = actions.GetEnumerator();
            while (all.MoveNext())
            {
                NewAIAction action = all.Current;
                if (action != null && !action.forceRun)
                {
                    action.forceRun = true;
                }
            }
        }

        /// <summary>
        /// Goals are matched by native pointer. A goal the AI has already finished and removed is
        /// not found.
        /// </summary>
        private static bool HasGoal(NewAIController ai, NewAIGoal goal)
        {
            Il2CppSystem.Collections.Generic.List<NewAIGoal> goals = ai.goals;
            if (goals == null)
            {
                return false;
            }

            Il2CppSystem.Collections.Generic.List<NewAIGoal>.Enumerator all = goals.GetEnumerator();
            while (all.MoveNext())
            {
                NewAIGoal current = all.Current;
                if (current != null && current.Pointer == goal.Pointer)
                {
                    return true;
                }
            }

            return false;
        }

        private static void DropGoal(Visit v)
        {
            NewAIGoal goal = v.Goal;
            // The goal is forgotten before it is removed. A failed removal isn't tried again, and
            // later calls do nothing.
            v.Goal = null;
            try
            {
                // Only removed while the AI still holds it, so a goal that has already ended isn't
                // removed twice.
                if (goal != null && v.Who.ai != null && HasGoal(v.Who.ai, goal))
                {
                    goal.Remove();
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning($"[approach] could not drop the goal: {e.Message}");
            }
        }
    }
}
