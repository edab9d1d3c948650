/*
 * Checks Approach, which sends one citizen at a time toward the player by giving them an AI goal,
 * and then either starts a conversation with a line or lets them linger nearby. Each test starts
 * with Host.NewGame and moves the world on with City.Frame, so goals, arrival, give-up checks and
 * callbacks only appear after a frame has run. Approach.Busy is a single flag for the whole game,
 * so a second Start is refused and every way a visit ends is checked to clear it.
 */
using CitizenContact;
using UnityEngine;
using Xunit;

public class ApproachTests
{
    [Fact]
    public void Visit_WalksOver_Talks_SaysTheLine_AndEndsWithTheTalk()
    {
        City city = Host.NewGame();
        int talked = 0;
        Visit visit = Approach.Start(city.Ada, "About your lights.", "t", onTalk: _ => talked++);

        // The goal is only handed out on the first frame after Start, aimed at the player's home
        // and the player, with a SearchArea action on this citizen.
        City.Frame();
        NewAIGoal goal = Assert.Single(city.Ada.ai.goals);
        Assert.Same(city.Home, goal.passedGameLocation);
        Assert.Same(city.Player, goal.passedHuman);
        Assert.Contains(goal.actions, a => a.preset.name == "SearchArea" && a.preset.actionLocation == AIActionPreset.ActionLocation.ThisCitizen);
        Assert.True(Approach.Busy);

        // Placing Ada close to the player in the home room puts her within reach, so the next
        // frame switches to talking, calls onTalk once and removes the walking goal.
        city.Ada.MoveTo(city.HomeRoom, new Vector3(3, 0, 2));
        City.Frame();
        Assert.True(visit.Talking && city.Ada.inConversation && Approach.CameToTalk(city.Ada));
        Assert.Equal(1, talked);
        Assert.Empty(city.Ada.ai.goals);
        Assert.True(City.RunUntil(() => city.Ada.speechController.speechQueue.Contains("About your lights.")));

        // The visit ends only when the conversation does, and GaveUp stays null because nothing
        // stopped it.
        city.Ada.inConversation = false;
        City.Frame();
        Assert.False(Approach.Busy);
        Assert.True(visit.Over);
        Assert.Null(visit.GaveUp);
    }

    [Fact]
    public void TurnUp_Arrives_LingersInsideTheGap_AndEnds()
    {
        City city = Host.NewGame();
        int arrived = 0;
        // With talk false, arrival still calls onTalk and the visit is over at once, but Busy
        // stays true through the 2-second linger.
        Visit visit = Approach.Start(city.Otto, "", "t", onTalk: _ => arrived++, talk: false, lingerSeconds: 2f);
        City.Frame();

        city.Otto.MoveTo(city.HomeRoom, new Vector3(4.5f, 0, 2));
        City.Frame();
        Assert.Equal(1, arrived);
        Assert.True(visit.Over && Approach.Busy && !visit.Talking);
        Assert.Single(city.Otto.ai.goals);

        // Inside 1.6 m the goal is dropped; beyond reach + 1 m it is given again.
        city.Otto.MoveTo(city.HomeRoom, new Vector3(3, 0, 2));
        City.Frame();
        Assert.Empty(city.Otto.ai.goals);
        city.Otto.MoveTo(city.HomeRoom, new Vector3(5.5f, 0, 2));
        City.Frame();
        // At this spot the citizen is between the two limits, so the goal dropped on the last
        // frame stays dropped instead of flickering back.
        Assert.Empty(city.Otto.ai.goals);
        city.Otto.MoveTo(city.HomeRoom, new Vector3(6.5f, 0, 2));
        City.Frame();
        Assert.Single(city.Otto.ai.goals);

        // When the linger runs out, Busy clears, the goal is removed and onTalk is not called
        // again.
        Assert.True(City.RunUntil(() => !Approach.Busy));
        Assert.Empty(city.Otto.ai.goals);
        Assert.Equal(1, arrived);
    }

    [Fact]
    public void Start_Refuses_WithTheReasonLogged()
    {
        City city = Host.NewGame(debugLogging: true);
        // Null, the player and a sleeping citizen are refused outright; the last refusal comes
        // from Ada's visit still holding the single slot, and the log names her.
        Assert.Null(Approach.Start(null, "", "nobody"));
        Assert.Null(Approach.Start(city.Player, "", "the player"));
        city.Otto.isAsleep = true;
        Assert.Null(Approach.Start(city.Otto, "", "asleep"));
        Assert.NotNull(Approach.Start(city.Ada, "", "first"));
        Assert.Null(Approach.Start(city.Otto, "", "second"));

        Assert.Contains("no visit (nobody): nobody to send", Host.Logged);
        Assert.Contains("no visit (the player): nobody to send", Host.Logged);
        Assert.Contains("no visit (asleep): Otto Brandt can't come now", Host.Logged);
        Assert.Contains("no visit (second): Ada Brandt is already on the way", Host.Logged);
    }

    [Theory]
    [InlineData("called off")]
    [InlineData("died")]
    [InlineData("knocked out")]
    [InlineData("couldn't reach you in time")]
    [InlineData("loading a save")]
    public void GiveUp_IsReportedOnce_AndDropsTheGoal(string why)
    {
        City city = Host.NewGame();
        List<string> reasons = [];
        // With giveUpHours 1, adding 1.01 game hours puts the clock just past the deadline.
        Visit visit = Approach.Start(city.Ada, "Hi", "t", onGaveUp: v => reasons.Add(v.GaveUp), giveUpHours: 1f);
        City.Frame();

        switch (why)
        {
            case "called off": Approach.Cancel(visit); break;
            case "died": city.Ada.isDead = true; break;
            case "knocked out": city.Ada.ai.ko = true; break;
            case "couldn't reach you in time": SessionData.Instance.gameTime += 1.01f; break;
            case "loading a save": Game.LoadSave(); break;
        }
        // Two frames run so that a reason reported twice would show up as a second entry in
        // reasons.
        City.Frame();
        City.Frame();

        Assert.Equal([why], reasons);
        Assert.True(visit.Over);
        Assert.False(Approach.Busy);
        Assert.Empty(city.Ada.ai.goals);
    }

    [Fact]
    public void NewGame_DropsTheVisit_WithoutACallback()
    {
        City city = Host.NewGame();
        bool told = false;
        Visit visit = Approach.Start(city.Ada, "Hi", "t", onGaveUp: _ => told = true);
        // A new game drops the visit silently: it is not marked over, no callback fires, and Busy
        // clears.
        Host.NewGame();
        Assert.False(Approach.Busy || visit.Over || told);
    }

    [Fact]
    public void Goal_IsKeptThroughTheHallway_AndRenewedInAnotherBuilding()
    {
        City city = Host.NewGame();
        Approach.Start(city.Ada, "Hi", "t");
        City.Frame();
        NewAIGoal first = Assert.Single(city.Ada.ai.goals);

        // The hallway is in the same building, so the same goal object is kept; another building
        // gets a new goal aimed at that place.
        city.Player.MoveTo(city.HallwayRoom, new Vector3(12, 0, 2));
        City.Frame();
        Assert.Same(first, Assert.Single(city.Ada.ai.goals));

        NewAddress shop = new() { name = "the shop", building = new NewBuilding(), company = new Company() };
        city.Player.MoveTo(new NewRoom { gameLocation = shop }, new Vector3(50, 0, 2));
        City.Frame();
        NewAIGoal second = Assert.Single(city.Ada.ai.goals);
        Assert.NotSame(first, second);
        Assert.Same(shop, second.passedGameLocation);
    }

    [Fact]
    public void LostGoal_IsGivenAgain_AndCounted()
    {
        City city = Host.NewGame();
        Visit visit = Approach.Start(city.Ada, "Hi", "t", run: true);
        City.Frame();
        NewAIGoal first = city.Ada.ai.goals[0];
        Assert.All(first.actions, a => Assert.True(a.forceRun));

        // A goal removed from outside is replaced on the next frame and counted in Lost; run true
        // had set forceRun on every action.
        first.Remove();
        City.Frame();
        Assert.NotSame(first, Assert.Single(city.Ada.ai.goals));
        Assert.Equal(1, visit.Lost);
    }

    [Fact]
    public void Reach_IsOnTheLevel_AndInTheSameBuilding()
    {
        City city = Host.NewGame();
        Visit visit = Approach.Start(city.Ada, "Hi", "t");

        // A y of 3 is too far off the level and another building is out of reach even at the same
        // x, while a y of 2 in the home room still counts.
        city.Ada.MoveTo(city.HomeRoom, new Vector3(2, 3, 2));
        City.Frame();
        Assert.False(visit.Talking);

        NewAddress across = new() { building = new NewBuilding() };
        city.Ada.MoveTo(new NewRoom { gameLocation = across }, new Vector3(3, 0, 2));
        City.Frame();
        Assert.False(visit.Talking);

        city.Ada.MoveTo(city.HomeRoom, new Vector3(3, 2, 4));
        City.Frame();
        Assert.True(visit.Talking);
    }

    [Fact]
    public void ThrowingCallback_DoesNotStopTheVisit()
    {
        City city = Host.NewGame();
        Visit visit = Approach.Start(city.Ada, "", "t", onTalk: _ => throw new InvalidOperationException("boom"));
        city.Ada.MoveTo(city.HomeRoom, new Vector3(3, 0, 2));
        City.Frame();

        // The exception from onTalk is caught and logged; the visit still reaches talking and
        // later ends normally.
        Assert.True(visit.Talking && Approach.Busy);
        Assert.Contains("callback failed", Host.Logged);
        city.Ada.inConversation = false;
        City.Frame();
        Assert.True(visit.Over);
    }

    [Fact]
    public void Start_ClampsReachLingerAndTime()
    {
        City city = Host.NewGame();
        SessionData.Instance.gameTime = 10f;
        // Bad values are raised to minimums: reach 0 becomes 1, linger -5 becomes 0, and 0 give-up
        // hours counts as 0.1, so GiveUpAt is 10 + 0.1 = 10.1.
        Visit visit = Approach.Start(city.Ada, "", "t", giveUpHours: 0f, reach: 0f, lingerSeconds: -5f);

        Assert.Equal(1f, visit.Reach);
        Assert.Equal(0f, visit.Linger);
        Assert.Equal(10.1f, visit.GiveUpAt, 4);
    }
}
