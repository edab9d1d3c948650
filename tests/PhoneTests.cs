/*
 * Checks Phone, which rings the player's phone from the caller's phone at the first fitting place
 * the player is known to use, and answers a pick-up with text built from the Call. Ring returns
 * either a Call or null with a logged reason. The Call then follows the game's PhoneCall through
 * City.Frame until it is answered, missed or ended. Only one call is held at a time, so Phone.Busy
 * and FreePhoneAt both reflect the call in progress.
 */
using CitizenContact;
using Xunit;

public class PhoneTests
{
    [Fact]
    public void Call_RingsFromTheCallersPhone_AndIsAnsweredWithTheirWords()
    {
        City city = Host.NewGame();
        int answered = 0;
        Call call = Phone.Ring(city.Ada, Phone.KnownPlaces(), c => $"It's {c.Caller.GetCitizenName()}.", "t",
            onAnswered: _ => answered++);

        // The call goes from the Brandts' phone to the player's home phone, and the answer text is
        // shown as soon as the player picks up.
        Assert.Equal("home", call.Where);
        Assert.Same(city.BrandtsPhone, call.Game.from);
        Assert.Same(city.HomePhone, call.Game.to);
        city.HomePhone.PickUp(city.Player);
        Assert.Equal("It's Ada Brandt.", DialogController.Instance.lastResponse);
        City.Frame();
        Assert.True(call.Answered && !call.Over);

        // The call is only over once the player hangs up, and it counts as answered, not missed,
        // with onAnswered called once.
        city.Player.activeCall.EndCall();
        City.Frame();
        Assert.True(call.Over);
        Assert.Null(call.Missed);
        Assert.Equal(1, answered);
    }

    [Fact]
    public void CallSeenTalkingBeforeTheGreeting_IsAnsweredOnce()
    {
        City city = Host.NewGame();
        int answered = 0;
        Call call = Phone.Ring(city.Ada, Phone.KnownPlaces(), _ => "Hi", "t", onAnswered: _ => answered++);
        // Forcing the talking state lets a frame see the call answered before the greeting runs;
        // the greeting still gives the answer, but no second answer is counted.
        call.Game.recevierNS = city.Player;
        call.Game.state = TelephoneController.CallState.talking;
        City.Frame();
        DialogController.Instance.ExecuteDialog(new EvidenceWitness.DialogOption { preset = call.Game.source.dialog });

        Assert.Equal("Hi", DialogController.Instance.lastResponse);
        Assert.Equal(1, answered);
    }

    [Fact]
    public void UnansweredCall_IsHungUpOnceAfterTheRingTime()
    {
        City city = Host.NewGame();
        List<string> missed = [];
        Call call = Phone.Ring(city.Ada, Phone.KnownPlaces(), _ => "Hi", "t", onMissed: c => missed.Add(c.Missed), ringHours: 0.1f);

        // With ringHours 0.1 the phone still rings at game time 0.34 and is hung up by 0.36; the
        // second frame shows that the miss and the hang-up each happen once.
        SessionData.Instance.gameTime = 0.34f;
        City.Frame();
        Assert.Equal(TelephoneController.CallState.ringing, call.Game.state);

        int hangUps = HangUps.Count;
        SessionData.Instance.gameTime = 0.36f;
        City.Frame();
        City.Frame();
        Assert.Equal(TelephoneController.CallState.ended, call.Game.state);
        Assert.Equal(["nobody picked up"], missed);
        Assert.Equal(hangUps + 1, HangUps.Count);
    }

    [Fact]
    public void CallPickedUpBySomeoneElse_IsMissed_WithTheirName()
    {
        City city = Host.NewGame();
        Call call = Phone.Ring(city.Ada, Phone.KnownPlaces(), _ => "Hi", "t");
        // Otto picking up keeps the call open even with the clock at 5; only when it ends is it
        // recorded as missed under his name, with one hang-up.
        city.HomePhone.PickUp(city.Otto);
        SessionData.Instance.gameTime = 5f;
        City.Frame();
        Assert.False(call.Over);

        int hangUps = HangUps.Count;
        call.Game.EndCall();
        City.Frame();
        Assert.Equal("Otto Brandt picked up instead", call.Missed);
        Assert.Equal(hangUps + 1, HangUps.Count);
    }

    [Fact]
    public void Ring_Refuses_WithTheReasonLogged()
    {
        City city = Host.NewGame(debugLogging: true);
        List<PhonePlace> home = Phone.KnownPlaces();

        // Each refusal tests one reason: the caller's home moved to the phoneless hallway, a place
        // list holding only the hallway, the player already talking, a second ring while Otto's
        // call is live, and no TelephoneController.
        city.Ada.MoveTo(city.HallwayRoom, default);
        city.Ada.home = city.Hallway;
        Assert.Null(Phone.Ring(city.Ada, home, _ => "", "no phone to call from"));
        Assert.Null(Phone.Ring(city.Otto, [new PhonePlace(city.Hallway, "hallway")], _ => "", "no phone for you"));
        city.Player.activeCall = new TelephoneController.PhoneCall { state = TelephoneController.CallState.talking };
        Assert.Null(Phone.Ring(city.Otto, home, _ => "", "on the phone"));
        city.Player.activeCall = null;
        Assert.NotNull(Phone.Ring(city.Otto, home, _ => "", "first"));
        Assert.Null(Phone.Ring(city.Otto, home, _ => "", "second"));
        TelephoneController.Instance = null;
        Assert.Null(Phone.Ring(city.Otto, home, _ => "", "no system"));

        foreach (string why in new[] { "(no phone to call from): no phone to call from", "(no phone for you): no phone where they know to find you",
                     "(on the phone): you're on the phone", "(second): Otto Brandt is already ringing", "(no system): no phone system yet" })
            Assert.Contains($"[phone] no call {why}", Host.Logged);
    }

    [Fact]
    public void CallNobodyRemembers_IsAnsweredWithTheFirstLostCallAnswerThatSaysSomething()
    {
        City city = Host.NewGame();
        Phone.AddLostCallAnswer(() => throw new InvalidOperationException("boom"));
        Phone.AddLostCallAnswer(() => "");
        Phone.AddLostCallAnswer(() => "Found it, never mind.");
        Phone.AddLostCallAnswer(() => "Not this one.");

        Phone.Ring(city.Ada, Phone.KnownPlaces(), _ => "Hi", "t");
        // Loading a save forgets the call and frees Phone, so the pick-up is answered by the
        // lost-call answers in order, skipping the one that throws and the empty one.
        Game.LoadSave();
        Assert.False(Phone.Busy);
        city.HomePhone.PickUp(city.Player);
        Assert.Equal("Found it, never mind.", DialogController.Instance.lastResponse);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void AnswerThatThrowsOrIsBlank_GivesSorryWrongNumber(bool throws)
    {
        City city = Host.NewGame();
        // An answer of only a space counts as blank and gets the same stock reply as one that
        // throws.
        Phone.Ring(city.Ada, Phone.KnownPlaces(), _ => throws ? throw new InvalidOperationException("boom") : " ", "t");
        city.HomePhone.PickUp(city.Player);
        Assert.Equal("Sorry, wrong number.", DialogController.Instance.lastResponse);
    }

    [Fact]
    public void KnownPlaces_AreHomeThenRentedRooms_AndABusyPhoneIsNotFree()
    {
        City city = Host.NewGame();
        NewAddress room = new() { id = 9, name = "room 9" };
        CityData.Instance.addressDictionary[9] = room;
        GameplayController.Instance.hotelGuests.AddRange([
            new GameplayController.HotelGuest { humanID = city.Otto.humanID, addID = 9 },
            new GameplayController.HotelGuest { humanID = city.Player.humanID, addID = 8 },
            new GameplayController.HotelGuest { humanID = city.Player.humanID, addID = 9 }]);

        // Home comes first; only the player's hotel rooms are added, so Otto's room 9 entry is
        // ignored and room 8 is dropped because no address has that id.
        Assert.Equal([new PhonePlace(city.Home, "home"), new PhonePlace(room, "hotel room")], Phone.KnownPlaces());
        Assert.Same(city.HomePhone, Phone.FreePhoneAt(city.Home));
        Assert.Null(Phone.FreePhoneAt(city.Hallway));
        // Ringing takes the home phone, so it is no longer free.
        Phone.Ring(city.Ada, Phone.KnownPlaces(), _ => "Hi", "t");
        Assert.Null(Phone.FreePhoneAt(city.Home));
    }

    [Fact]
    public void PlaceThePlayerIsAt_Wins_AndOnlyIfThereIsSkippedElsewhere()
    {
        City city = Host.NewGame();
        city.Player.MoveTo(city.BrandtsRoom, default);
        List<PhonePlace> places = [new(city.Home, "home"), new(city.Brandts, "next door", OnlyIfThere: true)];
        // from overrides the caller's own phone, and next door wins because the player is in the
        // Brandts' room, even though home is listed first.
        Call call = Phone.Ring(city.Ada, places, _ => "Hi", "t", from: city.HomePhone);
        Assert.Equal("next door", call.Where);
        call.Game.EndCall();
        City.Frame();

        city.Player.MoveTo(city.HallwayRoom, default);
        // With the player in the hallway, next door is skipped as OnlyIfThere even though it is
        // listed first, so home is used.
        Assert.Equal("home", Phone.Ring(city.Ada, [places[1], places[0]], _ => "Hi", "t").Where);
    }
}
