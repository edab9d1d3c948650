// Stand-in for the game's own interop types (global namespace, as the game's are): only the types
// and members the plug-in and the example's host part use, with fields where the game has fields
// and singletons as Instance. Behaviour is plain and only where a job needs it: goals,
// conversation, speech, calls and pick-up, dialog execution, the string and DDS tables, the frame
// method, and a new game and a load that raise SOD.Common's events.
using System.Runtime.CompilerServices;
using Il2CppInterop.Runtime;
using Il2CppSystem.Collections.Generic;
using SOD.Common;
using UnityEngine;

/// <summary>Starting a new game and loading a save.</summary>
public static class Game
{
    /// <summary>A fresh session, player and city, empty until the host fills it.</summary>
    public static Player NewGame()
    {
        SessionData.Instance = new SessionData();
        Player.Instance = new Player();
        InteractionController.Instance = new InteractionController();
        RoutineControls.Instance = new RoutineControls();
        TelephoneController.Instance = new TelephoneController();
        GameplayController.Instance = new GameplayController();
        CityData.Instance = new CityData();
        DialogController.Instance = new DialogController();
        Toolbox.Instance ??= new Toolbox();
        Lib.SaveGame.RaiseAfterNewGame();
        return Player.Instance;
    }

    /// <summary>Loads a save; the stand-in's saves hold the world as it is.</summary>
    public static void LoadSave()
    {
        Lib.SaveGame.RaiseBeforeLoad();
        Lib.SaveGame.RaiseAfterLoad();
    }
}

public class SessionData
{
    public static SessionData Instance;

    /// <summary>In game hours.</summary>
    public float gameTime;

    /// <summary>The game's frame: the host calls it once a frame, and mods hook it.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
    }
}

/// <summary>The game's string tables, by table and key.</summary>
public static class Strings
{
    public static readonly Dictionary<string, Dictionary<string, string>> tables = new();

    public static string Get(string table, string key) =>
        tables.TryGetValue(table, out var entries) && entries.TryGetValue(key, out var text) ? text : "";
}

public class Toolbox
{
    public static Toolbox Instance;

    public Dictionary<string, DDSSaveClasses.DDSBlockSave> allDDSBlocks = new();
    public Dictionary<string, DDSSaveClasses.DDSMessageSave> allDDSMessages = new();
    public Dictionary<string, DDSSaveClasses.DDSTreeSave> allDDSTrees = new();
}

public class DDSSaveClasses
{
    public class DDSBlockSave
    {
    }

    public class DDSBlockCondition
    {
        public string blockID, instanceID;
    }

    public class DDSMessageSave
    {
        public List<DDSBlockCondition> blocks = new();
    }

    public class DDSMessageSettings
    {
        public string msgID, instanceID;
    }

    public class DDSTreeSave
    {
        public string startingMessage;
        public List<DDSMessageSettings> messages = new();
        public Dictionary<string, DDSMessageSettings> messageRef;
    }
}

// ---- people -------------------------------------------------------------

public class Actor : MonoBehaviour
{
}

public class Human : Actor
{
    public int humanID;
    public string citizenName = "";
    public bool isPlayer, isDead, isAsleep, isStunned, inConversation;
    public NewAIController ai;
    public SpeechController speechController = new();
    public NewAddress home;
    public NewRoom currentRoom;
    public NewGameLocation currentGameLocation;
    public NewBuilding currentBuilding;

    public string GetCitizenName() => citizenName;

    /// <summary>Puts them at a spot in a room: the walking, which the host does.</summary>
    public void MoveTo(NewRoom room, Vector3 at)
    {
        currentRoom = room;
        currentGameLocation = room.gameLocation;
        currentBuilding = room.gameLocation.building;
        transform.position = at;
    }
}

public class Citizen : Human
{
    public Citizen() => ai = new NewAIController { human = this };
}

public class Player : Human
{
    public static Player Instance;

    public Interactable interactingWith;
    public bool isHiding, transitionActive, playerKOInProgress, spendingTimeMode;
    public TelephoneController.PhoneCall activeCall;

    public Player() => isPlayer = true;
}

public class SpeechController
{
    public bool speechActive;
    public List<string> speechQueue = new();
}

public class NewAIController
{
    public enum ReactionState
    {
        normal,
    }

    public Human human;
    public bool ko, inCombat, inFleeState;
    public ReactionState reactionState;
    public List<NewAIGoal> goals = new();

    /// <summary>Starts the game's conversation with the player.</summary>
    public void TalkTo(InteractionController.ConversationType convoType) => human.inConversation = true;

    /// <summary>A goal from a preset, with one action for each of the preset's actions.</summary>
    public NewAIGoal CreateNewGoal(AIGoalPreset preset, NewGameLocation passedGameLocation, Human passedHuman, int priority)
    {
        NewAIGoal goal = new() { ai = this, passedGameLocation = passedGameLocation, passedHuman = passedHuman, priority = priority };
        foreach (AIGoalPreset.GoalActionSetup setup in preset.actionsSetup)
            foreach (AIActionPreset action in setup.actions)
                goal.actions.Add(new NewAIAction { preset = action });
        goals.Add(goal);
        return goal;
    }
}

public class NewAIGoal : Il2CppObjectBase
{
    public NewAIController ai;
    public NewGameLocation passedGameLocation;
    public Human passedHuman;
    public int priority;
    public List<NewAIAction> actions = new();

    public void Remove() => ai.goals.Remove(this);
}

public class NewAIAction
{
    public AIActionPreset preset;
    public bool forceRun;
}

public class AIGoalPreset : ScriptableObject
{
    public class GoalActionSetup
    {
        public List<AIActionPreset> actions = new();
    }

    public string presetName;
    public bool disableSave, forcePriorityUpdateOnCreation, overrideLightingBehaviour, raiseAlarm;
    public List<GoalActionSetup> actionsSetup = new();
}

public class AIActionPreset : ScriptableObject
{
    public enum CombatPose
    {
        No,
        Always,
    }

    public enum ActionLocation
    {
        PassedGameLocation,
        ThisCitizen,
    }

    public CombatPose useCombatPose;
    public bool turnAllGamelocationLightsOff, overrideGoalLightRule;
    public ActionLocation actionLocation;
}

public class RoutineControls
{
    public static RoutineControls Instance;

    public AIGoalPreset enforcerResponse;
}

public class InteractionController
{
    public enum ConversationType
    {
        normal,
    }

    public static InteractionController Instance;

    public bool dialogMode;
}

// ---- places -------------------------------------------------------------

public class NewBuilding : Object
{
}

public class NewGameLocation : Object
{
    public NewBuilding building;
    public List<Telephone> telephones = new();

    public NewAddress thisAsAddress => this as NewAddress;
}

public class NewAddress : NewGameLocation
{
    public int id;
    public Residence residence;
    public Company company;
}

public class Residence
{
}

public class Company
{
}

public class NewRoom : Object
{
    public NewGameLocation gameLocation;
}

public class NewNode
{
}

public class Interactable
{
}

public class SideJob
{
}

public class CityData
{
    public static CityData Instance;

    public Dictionary<int, NewAddress> addressDictionary = new();
}

public class GameplayController
{
    public class HotelGuest
    {
        public int humanID, addID;
    }

    public static GameplayController Instance;

    public List<HotelGuest> hotelGuests = new();
}

// ---- phones and dialogs -------------------------------------------------

public class Telephone : Il2CppObjectBase
{
    public int number;
    public List<TelephoneController.PhoneCall> activeCall = new();

    /// <summary>Someone lifts the receiver and answers the call ringing here; when it is the
    /// player and the call starts a script, its dialog runs.</summary>
    public void PickUp(Human who)
    {
        TelephoneController.PhoneCall call =
            activeCall.Find(c => c.to == this && c.state == TelephoneController.CallState.ringing);
        if (call == null) return;
        call.recevierNS = who;
        call.state = TelephoneController.CallState.talking;
        if (!who.isPlayer) return;
        Player.Instance.activeCall = call;
        if (call.source.callType == TelephoneController.CallType.startScript)
            DialogController.Instance.ExecuteDialog(new EvidenceWitness.DialogOption { preset = call.source.dialog });
    }
}

/// <summary>Rings calls between phones; a call rings until someone picks up or it is ended.</summary>
public class TelephoneController
{
    public enum CallState
    {
        ringing,
        talking,
        ended,
    }

    public enum CallType
    {
        startScript,
    }

    public class CallSource
    {
        public CallType callType;
        public DialogPreset dialog;

        public CallSource(CallType callType, DialogPreset dialog)
        {
            this.callType = callType;
            this.dialog = dialog;
        }
    }

    public class PhoneCall
    {
        public Telephone from, to;
        public Human recevierNS;
        public CallSource source;
        public CallState state;

        public void EndCall()
        {
            state = CallState.ended;
            from.activeCall.Remove(this);
            to.activeCall.Remove(this);
        }
    }

    public static TelephoneController Instance;

    public PhoneCall CreateNewCall(Telephone from, Telephone to, Human caller, Human receiver, CallSource source,
        float maxRingTime, bool forceAnswerable)
    {
        PhoneCall call = new() { from = from, to = to, source = source, state = CallState.ringing };
        from.activeCall.Add(call);
        to.activeCall.Add(call);
        return call;
    }
}

public class DialogPreset : ScriptableObject
{
    public class Response
    {
        public string blockId;
        public bool onSuccess, onFail;
    }

    public List<Response> responses = new();
}

public class EvidenceWitness
{
    public class DialogOption
    {
        public DialogPreset preset;
    }
}

public class DialogController
{
    public enum ForceSuccess
    {
        none,
        success,
    }

    public static DialogController Instance;

    /// <summary>The reply the player last heard, from the DDS string table.</summary>
    public string lastResponse;

    /// <summary>Says a dialog and delivers its reply. The stand-in rolls no dice: a dialog
    /// succeeds only when forced to.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool ExecuteDialog(EvidenceWitness.DialogOption dialog, ForceSuccess forceSuccess = ForceSuccess.none)
    {
        bool success = forceSuccess == ForceSuccess.success;
        DialogPreset.Response reply = dialog.preset.responses.Find(r => success ? r.onSuccess : r.onFail);
        lastResponse = reply == null ? null : Strings.Get("dds.blocks", reply.blockId);
        return success;
    }
}
