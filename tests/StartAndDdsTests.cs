/*
 * Checks the per-frame tick and the greeting guard behind phone calls, and the Dds helpers that
 * register text blocks, messages and vmail trees.
 */
using CitizenContact;
using Xunit;

public class StartAndDdsTests
{
    [Fact]
    public void Load_TicksEachFrame_AndForcesTheGreeting()
    {
        City city = Host.NewGame();
        Call call = Phone.Ring(city.Ada, Phone.KnownPlaces(), _ => "Hi", "start");

        // The guard forces the greeting's success and puts the caller's answer in place.
        Assert.True(DialogController.Instance.ExecuteDialog(new EvidenceWitness.DialogOption { preset = call.Game.source.dialog }));
        Assert.Equal("Hi", DialogController.Instance.lastResponse);

        // Ending the call does not free Phone at once; the next frame sees the end and clears
        // Busy.
        call.Game.EndCall();
        Assert.True(Phone.Busy);
        City.Frame();
        Assert.False(Phone.Busy);
        Assert.True(call.Over);
    }

    [Fact]
    public void VmailTree_OpensOnTheBlocksText_AndABlockAddedAgainChangesIt()
    {
        Host.NewGame();
        Dds.AddBlock("t_vm_1", "one", "Meet me");
        Dds.AddBlock("t_vm_2", "two", "at noon.");
        Dds.AddMessage("t_vm", "msg", [("t_vm_1", "a"), ("t_vm_2", "b")]);
        Dds.AddVmailTree("t_vm_tree", "tree", "t_vm", "m1");

        Assert.True(Dds.Ready);
        Assert.True(Dds.HasTree("t_vm_tree"));
        Assert.Equal("Meet me at noon.", City.VmailText("t_vm_tree"));
        // The tree joins its blocks with a space, and registering t_vm_2 again replaces its text,
        // so the tree shows the new words.
        Dds.AddBlock("t_vm_2", "two", "at one.");
        Assert.Equal("Meet me at one.", City.VmailText("t_vm_tree"));
    }

    [Fact]
    public void IdsAlreadyRegistered_AreLeftAlone()
    {
        Host.NewGame();
        Dds.AddBlock("t_id_1", "one", "First.");
        Dds.AddBlock("t_id_2", "two", "Second.");
        Dds.AddMessage("t_id", "msg", [("t_id_1", "a")]);
        // Unlike blocks, a message or tree id that already exists keeps its first content, so the
        // tree still reads First.
        Dds.AddMessage("t_id", "msg", [("t_id_2", "a")]);
        Dds.AddVmailTree("t_id_tree", "tree", "t_id", "m1");
        Dds.AddMessage("t_id_other", "msg", [("t_id_2", "a")]);
        Dds.AddVmailTree("t_id_tree", "tree", "t_id_other", "m1");

        Assert.Equal("First.", City.VmailText("t_id_tree"));
    }
}
