using UnityEngine;

/// <summary>
/// The host's side of a game: a new game with a small city, the frames, and what the player and
/// the city's people do by hand. The city is one building: your flat and the Brandts' next door,
/// each with a phone, and the hallway between them.
/// </summary>
public sealed class City
{
    public Player Player;
    public Citizen Ada, Otto;
    public NewBuilding Building;
    public NewAddress Home, Brandts, Hallway;
    public NewRoom HomeRoom, BrandtsRoom, HallwayRoom;
    public Telephone HomePhone, BrandtsPhone;

    public static City NewGame()
    {
        City city = new() { Player = Game.NewGame(), Building = new NewBuilding { name = "Canal House" } };
        city.Home = city.Address(1, "your flat", true, 5551001, out city.HomeRoom, out city.HomePhone);
        city.Brandts = city.Address(2, "the Brandts' flat", true, 5551002, out city.BrandtsRoom, out city.BrandtsPhone);
        city.Hallway = city.Address(3, "the hallway", false, 0, out city.HallwayRoom, out _);

        city.Player.humanID = 1;
        city.Player.citizenName = "you";
        city.Player.home = city.Home;
        city.Player.MoveTo(city.HomeRoom, new Vector3(2, 0, 2));
        city.Ada = city.Resident(2, "Ada Brandt", new Vector3(22, 0, 2));
        city.Otto = city.Resident(3, "Otto Brandt", new Vector3(24, 0, 3));

        // The city's goal for enforcers answering a call, which the plug-in copies.
        AIGoalPreset.GoalActionSetup steps = new();
        foreach (string action in new[] { "GoToLocation", "SearchArea", "Arrest" })
            steps.actions.Add(new AIActionPreset { name = action, useCombatPose = AIActionPreset.CombatPose.Always });
        AIGoalPreset response = new() { name = "EnforcerResponse", raiseAlarm = true, overrideLightingBehaviour = true };
        response.actionsSetup.Add(steps);
        RoutineControls.Instance.enforcerResponse = response;
        return city;
    }

    /// <summary>One game frame.</summary>
    public static void Frame() => SessionData.Instance.Update();

    /// <summary>Runs frames, about sixty a second, until done or the seconds have passed.</summary>
    public static bool RunUntil(Func<bool> done, float seconds = 5f)
    {
        float end = Time.unscaledTime + seconds;
        while (true)
        {
            Frame();
            if (done()) return true;
            if (Time.unscaledTime > end) return false;
            Thread.Sleep(15);
        }
    }

    /// <summary>A vmail tree's opening text, read back through the game's DDS tables and strings.</summary>
    public static string VmailText(string treeId)
    {
        Toolbox dds = Toolbox.Instance;
        DDSSaveClasses.DDSTreeSave tree = dds.allDDSTrees[treeId];
        DDSSaveClasses.DDSMessageSave message = dds.allDDSMessages[tree.messageRef[tree.startingMessage].msgID];
        return string.Join(" ", message.blocks.Select(b => Strings.Get("dds.blocks", b.blockID)));
    }

    private NewAddress Address(int id, string name, bool lived, int number, out NewRoom room, out Telephone phone)
    {
        NewAddress address = new() { id = id, name = name, building = Building, residence = lived ? new Residence() : null };
        phone = number > 0 ? new Telephone { number = number } : null;
        if (phone != null) address.telephones.Add(phone);
        room = new NewRoom { name = name, gameLocation = address };
        CityData.Instance.addressDictionary[id] = address;
        return address;
    }

    private Citizen Resident(int id, string name, Vector3 at)
    {
        Citizen citizen = new() { humanID = id, citizenName = name, home = Brandts };
        citizen.MoveTo(BrandtsRoom, at);
        return citizen;
    }
}
