using BepInEx.Unity.IL2CPP;
using CitizenContact;
using UnityEngine;

// The host's part: BepInEx loads the plug-in, a new game starts, frames run, the player acts by
// hand, and the plug-in is called the way another mod would call it.
var plugin = IL2CPPChainloader.LoadPlugins(typeof(Plugin).Assembly)[0];
plugin.Config.Bind("Debug", "DebugLogging", false).Value = true;
var city = City.NewGame();

// A vmail of one message in two blocks.
Dds.AddBlock("cc_lights_1", "lights 1", "Your lights were on all night.");
Dds.AddBlock("cc_lights_2", "lights 2", "Knock on our door some time. - Ada");
Dds.AddMessage("cc_lights", "lights", [("cc_lights_1", "b1"), ("cc_lights_2", "b2")]);
Dds.AddVmailTree("cc_lights_tree", "lights", "cc_lights", "m1");
Console.WriteLine($"host: vmail reads \"{City.VmailText("cc_lights_tree")}\"");

// Ada comes over to talk; Otto can't come while she is on her way.
var visit = Approach.Start(city.Ada, "Got a minute? It's about your lights.", "example",
    onTalk: v => Console.WriteLine($"host: {v.Who.GetCitizenName()} is talking to you"));
Approach.Start(city.Otto, "Me too.", "second visit");
City.RunUntil(() => city.Ada.ai.goals.Count > 0);
Console.WriteLine("host: Ada walks over to you");
city.Ada.MoveTo(city.HomeRoom, new Vector3(3.5f, 0, 2));
City.RunUntil(() => visit.Talking);
City.RunUntil(() => false, 3f);
Console.WriteLine($"host: Ada's speech queue: {string.Join(" | ", city.Ada.speechController.speechQueue)}");
city.Ada.inConversation = false;
City.RunUntil(() => !Approach.Busy);
Console.WriteLine($"host: the visit is over: {visit.Over}");

// Otto only turns up, lingers a second, and goes.
var turnUp = Approach.Start(city.Otto, "", "turn-up", talk: false, lingerSeconds: 1f);
City.RunUntil(() => city.Otto.ai.goals.Count > 0);
city.Otto.MoveTo(city.HomeRoom, new Vector3(4, 0, 3));
City.RunUntil(() => !Approach.Busy);
Console.WriteLine($"host: Otto lingered and left: {turnUp.Over}");

// Ada rings you at home; you pick up.
Phone.Ring(city.Ada, Phone.KnownPlaces(), c => "It's Ada. You left your lights on again.", "example",
    onAnswered: c => Console.WriteLine($"host: call answered at {c.Where}"));
city.HomePhone.PickUp(city.Player);
Console.WriteLine($"host: you hear \"{DialogController.Instance.lastResponse}\"");
city.Player.activeCall.EndCall();
City.Frame();

// Otto rings; nobody picks up, and game time passes.
Phone.Ring(city.Otto, Phone.KnownPlaces(), c => "Otto here.", "missed",
    onMissed: c => Console.WriteLine($"host: missed call: {c.Missed}"));
SessionData.Instance.gameTime += 0.5f;
City.Frame();

// A call rings across a load, which forgets it; picked up, it is answered by the lost call answer.
Phone.AddLostCallAnswer(() => "Oh - never mind, I found it.");
Phone.Ring(city.Ada, Phone.KnownPlaces(), c => "It's Ada.", "across a load");
Game.LoadSave();
city.HomePhone.PickUp(city.Player);
Console.WriteLine($"host: you hear \"{DialogController.Instance.lastResponse}\"");
