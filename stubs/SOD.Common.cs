// Stand-in for SOD.Common, the shared modding library: its save-game events (raised by the game
// stand-in's new game and load), custom dialogs, speech and the DDS string table. Only what the
// plug-in uses.
using System;
using System.Collections.Generic;
using SOD.Common.Helpers;
using SOD.Common.Helpers.DialogObjects;

namespace SOD.Common
{
    public static class Lib
    {
        public static SaveGameHelper SaveGame { get; } = new();
        public static DialogsHelper Dialogs { get; } = new();
        public static DdsStringsHelper DdsStrings { get; } = new();
    }
}

namespace SOD.Common.Helpers
{
    public sealed class SaveGameHelper
    {
        public event EventHandler OnBeforeLoad;
        public event EventHandler OnAfterLoad;
        public event EventHandler OnAfterNewGame;

        internal void RaiseBeforeLoad() => OnBeforeLoad?.Invoke(this, EventArgs.Empty);
        internal void RaiseAfterLoad() => OnAfterLoad?.Invoke(this, EventArgs.Empty);
        internal void RaiseAfterNewGame() => OnAfterNewGame?.Invoke(this, EventArgs.Empty);
    }

    public sealed class DialogsHelper
    {
        public DialogBuilder Builder(string name) => new(name);

        /// <summary>Gives a citizen a line to say; interrupting drops what they had queued.</summary>
        public void Speak(Citizen citizen, string text, bool interrupt)
        {
            SpeechController speech = citizen.speechController;
            if (interrupt) speech.speechQueue.Clear();
            speech.speechQueue.Add(text);
            speech.speechActive = true;
        }
    }

    /// <summary>Writes into the game's string tables.</summary>
    public sealed class DdsStringsHelper
    {
        public void AddOrUpdate(string table, string key, string text)
        {
            if (!Strings.tables.TryGetValue(table, out var entries))
                Strings.tables[table] = entries = new();
            entries[key] = text;
        }
    }
}

namespace SOD.Common.Helpers.DialogObjects
{
    /// <summary>How a custom dialog behaves in the game.</summary>
    public interface IDialogLogic
    {
        bool IsDialogShown(DialogPreset preset, Citizen saysTo, SideJob jobRef);

        DialogController.ForceSuccess ShouldDialogSucceedOverride(DialogController instance,
            EvidenceWitness.DialogOption dialog, Citizen saysTo, NewNode where, Actor saidBy);

        void OnDialogExecute(DialogController instance, Citizen saysTo, Interactable saysToInteractable,
            NewNode where, Actor saidBy, bool success, NewRoom roomRef, SideJob jobRef);
    }

    public sealed record DialogResponse(string BlockId);

    public sealed record DialogObject(DialogPreset Preset, List<DialogResponse> Responses);

    public sealed class DialogBuilder
    {
        private readonly string _name;
        private readonly List<(string text, bool onSuccess, bool onFail)> _responses = new();
        private string _text = "";

        internal DialogBuilder(string name) => _name = name;

        public DialogBuilder SetText(string text)
        {
            _text = text;
            return this;
        }

        /// <summary>The stand-in game offers no custom dialog in conversation and rolls for no
        /// success, so the logic is never asked.</summary>
        public DialogBuilder SetDialogLogic(IDialogLogic logic) => this;

        /// <summary>A reply given when the dialog succeeds, fails, or both.</summary>
        public DialogBuilder AddResponse(string text, bool onSuccess, bool onFail)
        {
            _responses.Add((text, onSuccess, onFail));
            return this;
        }

        /// <summary>Makes the game's preset and puts its texts into the DDS string table.</summary>
        public DialogObject CreateAndRegister()
        {
            DialogPreset preset = new() { name = _name };
            Lib.DdsStrings.AddOrUpdate("dds.blocks", _name, _text);
            List<DialogResponse> responses = new();
            for (int i = 0; i < _responses.Count; i++)
            {
                string blockId = $"{_name}.{i}";
                Lib.DdsStrings.AddOrUpdate("dds.blocks", blockId, _responses[i].text);
                preset.responses.Add(new DialogPreset.Response
                    { blockId = blockId, onSuccess = _responses[i].onSuccess, onFail = _responses[i].onFail });
                responses.Add(new DialogResponse(blockId));
            }
            return new DialogObject(preset, responses);
        }
    }
}
