/*
 * Builds dialog blocks, messages and vmail trees at runtime by splicing ids and names into JSON
 * templates, deserialising them with JsonUtility and storing them in the Toolbox tables by id. The
 * three kinds refer to one another only by id: a tree names one message, and a message lists block
 * ids with instance ids. Block text is kept separately through DdsStrings. Each Add method does
 * nothing when Toolbox.Instance is null.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static SOD.Common.Lib;

namespace CitizenContact;

/// <summary>
///     Dynamic DDS: blocks, messages and trees are built from JSON with
///     <c>JsonUtility.FromJson</c> and stored in the game's tables.
/// </summary>
public static class Dds
{
    /// <summary>
    /// AddVmailTree reads allDDSTrees without a null check of its own, so callers can test this
    /// first.
    /// </summary>
    public static bool Ready => Toolbox.Instance?.allDDSTrees != null;

    /// <summary>Both tables are keyed by id; adding a block again only updates its text.</summary>
    public static void AddBlock(string id, string name, string text)
    {
        var tb = Toolbox.Instance;
        if (tb == null) return;

        // Only the first add for an id creates the block entry; a repeat keeps the first name and
        // only replaces the text below.
        if (!tb.allDDSBlocks.ContainsKey(id))
            tb.allDDSBlocks[id] = JsonUtility.FromJson<DDSSaveClasses.DDSBlockSave>(
                "{\"name\":\"" + name + "\",\"id\":\"" + id + "\",\"replacements\":[]}");

        DdsStrings.AddOrUpdate("dds.blocks", id, text);
    }

    public static void AddMessage(string id, string name, IEnumerable<(string block, string instance)> blocks)
    {
        var tb = Toolbox.Instance;
        // A repeated message id is ignored, so the blocks of the first registration stay in place.
        if (tb == null || tb.allDDSMessages.ContainsKey(id)) return;

        // Each (block, instance) pair becomes one condition object, kept in input order; an empty
        // sequence gives an empty blocks array.
        var items = string.Join(",", blocks.Select(b => BlockCondition(b.block, b.instance)));
        tb.allDDSMessages[id] = JsonUtility.FromJson<DDSSaveClasses.DDSMessageSave>(
            "{\"name\":\"" + name + "\",\"id\":\"" + id + "\",\"blocks\":[" + items + "]}");
    }

    public static void AddVmailTree(string id, string name, string messageId, string instanceId)
    {
        var tb = Toolbox.Instance;
        if (tb == null || tb.allDDSTrees.ContainsKey(id)) return;

        var tree = JsonUtility.FromJson<DDSSaveClasses.DDSTreeSave>(TreeJson(id, name, messageId, instanceId));
        // JsonUtility leaves messageRef unset, so it is rebuilt here keyed by instance id;
        // TreeJson always yields exactly one message, giving one entry.
        tree.messageRef = new Il2CppSystem.Collections.Generic.Dictionary<string, DDSSaveClasses.DDSMessageSettings>();
        foreach (var m in tree.messages)
            tree.messageRef[m.instanceID] = m;

        tb.allDDSTrees[id] = tree;
    }
    
    public static bool HasTree(string id) => Toolbox.Instance?.allDDSTrees?.ContainsKey(id) == true;

    private static string BlockCondition(string blockId, string instanceId) =>
        "{\"blockID\":\"" + blockId + "\",\"instanceID\":\"" + instanceId +
        "\",\"alwaysDisplay\":true,\"group\":0,\"forceScope\":0,\"useTraits\":false,\"traitConditions\":0,\"traits\":[]}";

    private static string Participant(bool required) =>
        "{\"required\":" + (required ? "true" : "false") +
        ",\"connection\":15,\"useJobs\":false,\"disableInbox\":false,\"jobs\":[],\"useTraits\":false,\"traits\":[],\"traitConditions\":0,\"triggers\":[]}";

    /// <summary>
    /// Participants A and B are required and C and D are not; startingMessage repeats the single
    /// message's instance id, so the tree starts at that message.
    /// </summary>
    private static string TreeJson(string id, string name, string messageId, string instanceId) =>
        "{\"name\":\"" + name + "\",\"id\":\"" + id + "\"," +
        "\"participantA\":" + Participant(true) + ",\"participantB\":" + Participant(true) +
        ",\"participantC\":" + Participant(false) + ",\"participantD\":" + Participant(false) + "," +
        "\"repeat\":1,\"triggerPoint\":3," +
        "\"messages\":[{\"msgID\":\"" + messageId + "\",\"elementName\":\"\",\"instanceID\":\"" + instanceId + "\"," +
        "\"saidBy\":1,\"saidTo\":0,\"pos\":{\"x\":0.0,\"y\":-64.0},\"size\":{\"x\":320.0,\"y\":300.0},\"rot\":0.0," +
        "\"font\":\"Halogen\",\"col\":{\"r\":0.0,\"g\":0.0,\"b\":0.0,\"a\":1.0}," +
        "\"fontSize\":22.0,\"charSpace\":0.0,\"wordSpace\":0.0,\"lineSpace\":16.0,\"paraSpace\":0.0," +
        "\"alignH\":0,\"alignV\":0,\"fontStyle\":0,\"order\":0,\"usePages\":false,\"isHandwriting\":false,\"links\":[]}]," +
        "\"stopMovement\":true,\"ignoreGlobalRepeat\":false,\"treeType\":1," +
        "\"document\":{\"background\":\"\",\"fill\":1,\"size\":{\"x\":0.0,\"y\":0.0},\"colour\":{\"r\":1.0,\"g\":1.0,\"b\":1.0,\"a\":1.0}}," +
        "\"startingMessage\":\"" + instanceId + "\",\"treeChance\":0.0,\"priority\":3," +
        "\"newspaperCategory\":0,\"newspaperContext\":0}";
}
