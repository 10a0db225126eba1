using System;
using System.Collections.Generic;
using System.Linq;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Mono.Collections.Generic;
using Polyfill.Bridges.Steps.S0_4_6f13_To_0_4_7f5;

namespace Polyfill.Bridges.Steps.S0_4_7f12_To_0_4_8f3;

/// <summary>
/// Holds only constants and static helpers, so Declare can be enumerated more than once and each
/// pass builds fresh records.
/// </summary>
internal sealed class Set : BridgeSet
{
    /// <summary>
    /// A prefix ending in a dot, joined to a simple name: Messaging + "Message" gives
    /// "Il2CppScheduleOne.Messaging.Message". Networking works the same way.
    /// </summary>
    private const string Messaging = "Il2CppScheduleOne.Messaging.";
    private const string Npc = "Il2CppScheduleOne.NPCs.NPC";
    private const string PropertyType = "Il2CppScheduleOne.Property.Property";
    private const string Interactable = "Il2CppScheduleOne.Interaction.InteractableObject";
    private const string Networking = "Il2CppScheduleOne.Networking.";
    /// <summary>
    /// The bridges look this type up in the Il2CppScheduleOne.Core assembly, where the other types
    /// here are placed in Assembly-CSharp.
    /// </summary>
    private const string ItemDefinition = "Il2CppScheduleOne.Core.Items.Framework.BaseItemDefinition";

    /// <summary>
    /// Every name here gets two bridges in Declare: an empty set_HasChanged and a get_HasChanged
    /// that answers true. Adding a saveable type adds both. NPC appears here and also in the
    /// InitializeSaveable bridge.
    /// </summary>
    private static readonly string[] Saveables =
    {
        "Il2CppScheduleOne.Economy.Customer",
        "Il2CppScheduleOne.Messaging.MSGConversation",
        "Il2CppScheduleOne.NPCs.NPC",
        "Il2CppScheduleOne.Product.ProductDefinition",
        "Il2CppScheduleOne.Property.Property",
        "Il2CppScheduleOne.Quests.Quest",
        "Il2CppScheduleOne.Storage.WorldStorageEntity",
        "Il2CppScheduleOne.Trash.TrashGenerator",
        "Il2CppScheduleOne.UI.Shop.ShopInterface",
        "Il2CppScheduleOne.Vehicles.LandVehicle"
    };

    /// <summary>
    /// Step, From and VerifiedTo are labels read through BridgeSet; nothing in this class reads
    /// them.
    /// </summary>
    internal override string Step => "0.4.7f12 -> 0.4.8f3";
    internal override string From => "0.4.8f3";
    internal override string VerifiedTo => "0.4.8f4";

    /// <summary>
    /// One reason text shared by all twenty HasChanged bridges, which are ten types with a setter
    /// and a getter each.
    /// </summary>
    private const string NoDirtyFlag = "0.4.7's ISaveable carried HasChanged, which saving read to skip what had not " +
                                        "changed; 0.4.8's ISaveable has no such flag and every saveable is written " +
                                        "on every save (ISaveable.cs, SaveManager.cs:230-290 on 0.4.8f4), so a " +
                                        "write changes nothing and a read is always true";

    /// <summary>
    /// An iterator, so no Emit callback runs here, and each enumeration yields the records in this
    /// order. ParameterTypes, where given, lists the old parameter types by full name, in order.
    /// </summary>
    internal override IEnumerable<Bridge> Declare()
    {
        // The getter body comes from the 0.4.5 step's EmitNpcName, so both steps answer a missing
        // NPCData the same way. Forwards.AsProperty then receives that getter, as it does the
        // other getters built here.
        yield return new Bridge
        {
            Assembly = "Assembly-CSharp", DeclaringType = Npc, OldName = "get_FullName", ParameterCount = 0,
            Because = "0.4.7's FullName was first and last name from NPCData.BasicInfo (NPC.cs:194-205 on 0.4.7f12); " +
                      "0.4.8's LongDisplayName is the same string from the same data (NPC.cs:198, :812-818 on " +
                      "0.4.8f4). Both throw before NPCData is set, so this answers the empty string there, as the " +
                      "0.4.5 bridge for fullName does",
            Emit = (module, npc) =>
                Forwards.AsProperty(npc, Bridges.Steps.S0_4_5f2_To_0_4_6f5.Set.EmitNpcName(module, npc, "get_FullName"))
        };

        // An old call new Message("hi", sender, true, 7) becomes this(literal "hi", sender)
        // followed by SetEndOfGroup(true); see EmitMessage.
        yield return new Bridge
        {
            Assembly = "Assembly-CSharp", DeclaringType = Messaging + "Message", OldName = ".ctor",
            ParameterCount = 4, AllowOverload = true,
            Because = "0.4.7's Message(text, sender, endOfGroup, messageId) stored the string and ignored any id but " +
                      "-1 (Message.cs:28-37 on 0.4.7f12); 0.4.8 holds a ResolvableText and builds one from a string " +
                      "as a literal (Message.cs:39-60 on 0.4.8f4). This takes the (ResolvableText, sender) form and " +
                      "sets the group flag, which is what the obsolete string form does, without its warning on " +
                      "every message",
            Emit = EmitMessage
        };
        // With oldCount 3, EmitDelayed looks for the four-parameter SendMessage whose second
        // parameter is a float, and passes 0 there.
        yield return new Bridge
        {
            Assembly = "Assembly-CSharp", DeclaringType = Messaging + "MSGConversation", OldName = "SendMessage",
            ParameterCount = 3, AllowOverload = true,
            Because = "0.4.7's SendMessage(message, notify, network) delivered at once (MSGConversation.cs:428 on " +
                      "0.4.7f12); 0.4.8 put a delay before the flags, defaulting to 0 (MSGConversation.cs:425 on " +
                      "0.4.8f4)",
            Emit = (module, type) => EmitDelayed(module, type, "SendMessage", 3)
        };
        // Same shape as SendMessage: SendMessage_Server(m, notify, id) is emitted as
        // SendMessage_Server(m, 0f, notify, id).
        yield return new Bridge
        {
            Assembly = "Assembly-CSharp", DeclaringType = Messaging + "MessagingManager",
            OldName = "SendMessage_Server", ParameterCount = 3, AllowOverload = true,
            Because = "0.4.7's SendMessage_Server(m, notify, id) (MessagingManager.cs:86 on 0.4.7f12) took a delay " +
                      "before the flag in 0.4.8 (MessagingManager.cs:103 on 0.4.8f4); 0 is what " +
                      "MSGConversation.SendMessage passes by default",
            Emit = (module, type) => EmitDelayed(module, type, "SendMessage_Server", 3)
        };
        // A one-parameter CreateSendableMessage exists in both releases, so the old one is told
        // apart by its System.String parameter.
        yield return new Bridge
        {
            Assembly = "Assembly-CSharp", DeclaringType = Messaging + "MSGConversation",
            OldName = "CreateSendableMessage", ParameterCount = 1, AllowOverload = true,
            ParameterTypes = new[] { "System.String" },
            Because = "0.4.7's CreateSendableMessage(string) (MSGConversation.cs:749 on 0.4.7f12) takes a " +
                      "ResolvableText on 0.4.8 (MSGConversation.cs:728 on 0.4.8f4); the string goes in as a literal, " +
                      "which resolves to itself",
            Emit = EmitCreateSendable
        };
        // The two-parameter constructor is pinned the same way, by its string and conversation
        // types.
        yield return new Bridge
        {
            Assembly = "Assembly-CSharp", DeclaringType = Messaging + "SendableMessage", OldName = ".ctor",
            ParameterCount = 2, AllowOverload = true,
            ParameterTypes = new[] { "System.String", Messaging + "MSGConversation" },
            Because = "0.4.7's SendableMessage(string, conversation) (SendableMessage.cs:29 on 0.4.7f12) takes a " +
                      "ResolvableText on 0.4.8 (SendableMessage.cs:29 on 0.4.8f4); the string goes in as a literal",
            Emit = EmitSendableCtor
        };
        yield return new Bridge
        {
            Assembly = "Assembly-CSharp", DeclaringType = Messaging + "SendableMessage", OldName = "get_Text",
            ParameterCount = 0,
            Because = "0.4.7's Text was the string the option showed (SendableMessage.cs:13 on 0.4.7f12); 0.4.8 " +
                      "resolves it against the conversation in GetResolvedText (SendableMessage.cs:88-92 on 0.4.8f4)",
            Emit = EmitSendableText
        };
        // Writes go through set_ResolvableText with the string wrapped as a literal; see
        // EmitSendableSetText.
        yield return new Bridge
        {
            Assembly = "Assembly-CSharp", DeclaringType = Messaging + "SendableMessage", OldName = "set_Text",
            ParameterCount = 1,
            Because = "0.4.7's Text was a public string field (SendableMessage.cs:13 on 0.4.7f12); 0.4.8 holds the " +
                      "ResolvableText property instead (SendableMessage.cs:23 on 0.4.8f4), set here to the string as " +
                      "a literal",
            Emit = EmitSendableSetText
        };
        // The fourth old argument is applied after construction through
        // set_DisableDefaultResponseBehaviour; see EmitResponse.
        yield return new Bridge
        {
            Assembly = "Assembly-CSharp", DeclaringType = Messaging + "Response", OldName = ".ctor",
            ParameterCount = 4, AllowOverload = true,
            Because = "0.4.7's Response(text, label, callback, disableDefaultResponseBehaviour) (Response.cs:18-24 on " +
                      "0.4.7f12) became Response(ResolvableText, label, onChosen) with the flag a public field " +
                      "(Response.cs:26-34 on 0.4.8f4); the text goes in as a literal and the flag is set after",
            Emit = EmitResponse
        };

        foreach (string saveable in Saveables)
        {
            // An empty void setter taking one bool, so old writes still bind and have no effect.
            yield return Forwards.Empty(saveable, "set_HasChanged", 1, m => m.TypeSystem.Void, NoDirtyFlag,
                m => m.TypeSystem.Boolean);
            // The getter is built by EmitTrue, so every old read sees true.
            yield return new Bridge
            {
                Assembly = "Assembly-CSharp", DeclaringType = saveable, OldName = "get_HasChanged", ParameterCount = 0,
                Because = NoDirtyFlag,
                Emit = (module, owner) => Forwards.AsProperty(owner, EmitTrue(module, "get_HasChanged"))
            };
        }

        // No parameters, a void return and an empty body: calls from mods return at once.
        yield return Forwards.Empty(Npc, "InitializeSaveable", 0, m => m.TypeSystem.Void,
            "0.4.7's NPC registered itself with SaveManager here (NPC.cs:588-591 on 0.4.7f12); 0.4.8's NPC is no " +
            "ISaveable and NPCManager saves every NPC itself, so there is nothing to register");

        // EmitForward1 is the one-argument forward: SetInteractionType(x) becomes
        // set_interactionType(x) on the same object.
        yield return new Bridge
        {
            Assembly = "Assembly-CSharp", DeclaringType = Interactable, OldName = "SetInteractionType",
            ParameterCount = 1,
            Because = "0.4.7's SetInteractionType wrote the interactionType field (InteractableObject.cs:77-80 on " +
                      "0.4.7f12); 0.4.8 keeps the field and reads it the same way, and dropped only the setter " +
                      "(InteractableObject.cs:41, :77 on 0.4.8f4)",
            Emit = (module, type) =>
                Forwards.EmitForward1(module, type, "SetInteractionType", "set_interactionType")
        };
        // Both this getter and the setter below target _currentMessage, so a value written through
        // the old name is read back through it.
        yield return new Bridge
        {
            Assembly = "Assembly-CSharp", DeclaringType = Interactable, OldName = "get_message", ParameterCount = 0,
            Because = "0.4.7's message was the prompt SetMessage wrote and ShowMessage showed " +
                      "(InteractableObject.cs:29, :87-90, :183 on 0.4.7f12); 0.4.8 keeps that prompt in " +
                      "_currentMessage (InteractableObject.cs:69, :105-108, :261 on 0.4.8f4)",
            Emit = (module, type) =>
                Forwards.EmitGetterRename(module, type, "get_message", "_currentMessage")
        };
        yield return new Bridge
        {
            Assembly = "Assembly-CSharp", DeclaringType = Interactable, OldName = "set_message", ParameterCount = 1,
            Because = "0.4.7's message was the prompt SetMessage wrote and ShowMessage showed " +
                      "(InteractableObject.cs:29, :87-90, :183 on 0.4.7f12); 0.4.8 keeps that prompt in " +
                      "_currentMessage (InteractableObject.cs:69, :105-108, :261 on 0.4.8f4)",
            Emit = (module, type) =>
                Forwards.EmitSetterRename(module, type, "set_message", "_currentMessage")
        };
        // Only the getter is bridged, and the old property is read as 0.4.8's InteractionMask.
        yield return new Bridge
        {
            Assembly = "Assembly-CSharp", DeclaringType = "Il2CppScheduleOne.Interaction.InteractionManager",
            OldName = "get_Interaction_SearchMask", ParameterCount = 0,
            Because = "0.4.7's Interaction_SearchMask (InteractionManager.cs on 0.4.7f12) is the same LayerMask as " +
                      "0.4.8's InteractionMask, renamed with its field (_interactionMask on 0.4.8f4)",
            Emit = (module, type) =>
                Forwards.EmitGetterRename(module, type, "get_Interaction_SearchMask", "InteractionMask")
        };

        // There is no string setter in 0.4.8 to forward to. EmitPropertyName builds a
        // LocalizableString from the value and stores that, and the getter below reads it back
        // through PropertyName.
        yield return new Bridge
        {
            Assembly = "Assembly-CSharp", DeclaringType = PropertyType, OldName = "set_propertyName",
            ParameterCount = 1,
            Because = "0.4.7's propertyName was the string PropertyName answered and the signs and map showed " +
                      "(Property.cs:58, :138 on 0.4.7f12); 0.4.8's PropertyName is _localizedName.Value " +
                      "(Property.cs:59, :133 on 0.4.8f4), so the name is written as a non-localized " +
                      "LocalizableString, which answers the string as given",
            Emit = EmitPropertyName
        };
        // Reads forward to PropertyName. It answers a name set through the setter above as well as
        // a localized one.
        yield return new Bridge
        {
            Assembly = "Assembly-CSharp", DeclaringType = PropertyType, OldName = "get_propertyName",
            ParameterCount = 0,
            Because = "0.4.7's PropertyName returned propertyName (Property.cs:138 on 0.4.7f12); 0.4.8's " +
                      "PropertyName is the same name, localized (Property.cs:133 on 0.4.8f4)",
            Emit = (module, type) => Forwards.EmitGetterRename(module, type, "get_propertyName", "PropertyName")
        };
        // An empty setter taking one bool, as for HasChanged.
        yield return Forwards.Empty(PropertyType, "set_AvailableInDemo", 1, m => m.TypeSystem.Void,
            "0.4.7's AvailableInDemo (Property.cs:60 on 0.4.7f12) is gone with the demo build in 0.4.8, and " +
            "nothing reads a property's demo flag any more",
            m => m.TypeSystem.Boolean);
        // A constant true from EmitTrue.
        yield return new Bridge
        {
            Assembly = "Assembly-CSharp", DeclaringType = PropertyType, OldName = "get_AvailableInDemo",
            ParameterCount = 0,
            Because = "0.4.7's AvailableInDemo defaulted to true (Property.cs:60 on 0.4.7f12) and 0.4.8 has no " +
                      "demo, so every property is available",
            Emit = (module, owner) => Forwards.AsProperty(owner, EmitTrue(module, "get_AvailableInDemo"))
        };

        // Only setters are bridged for Name and Description. Held.EmitHeldSetter is given the
        // setter name and the string value type.
        yield return new Bridge
        {
            Assembly = "Il2CppScheduleOne.Core", DeclaringType = ItemDefinition, OldName = "set_Name", ParameterCount = 1,
            Because = "0.4.7's Name was a public string field (BaseItemDefinition.cs:11 on 0.4.7f12); 0.4.8's Name " +
                      "is a getter over the LocalizedString _name (BaseItemDefinition.cs:50 on 0.4.8f4), so the " +
                      "string is kept per definition and the getter answers it",
            Emit = (module, type) => Held.EmitHeldSetter(module, type, "set_Name", module.TypeSystem.String)
        };
        yield return new Bridge
        {
            Assembly = "Il2CppScheduleOne.Core", DeclaringType = ItemDefinition, OldName = "set_Description",
            ParameterCount = 1,
            Because = "0.4.7's Description was a public string field (BaseItemDefinition.cs:16 on 0.4.7f12); " +
                      "0.4.8's Description is a getter over the LocalizedString _description " +
                      "(BaseItemDefinition.cs:62 on 0.4.8f4), so the string is kept per definition and the getter " +
                      "answers it",
            Emit = (module, type) => Held.EmitHeldSetter(module, type, "set_Description", module.TypeSystem.String)
        };
        // Effect is looked up in Assembly-CSharp, not the Core assembly that holds
        // BaseItemDefinition, yet it goes through the same Held helper.
        yield return new Bridge
        {
            Assembly = "Assembly-CSharp", DeclaringType = "Il2CppScheduleOne.Effects.Effect",
            OldName = "set_Name", ParameterCount = 1,
            Because = "0.4.7's Name was a public string field (Effect.cs:10 on 0.4.7f12); 0.4.8's Name returns " +
                      "_localizedName.GetLocalizedString() while the game runs (Effect.cs:49-58 on 0.4.8f4), so the " +
                      "string is kept per effect and the getter answers it",
            Emit = (module, type) => Held.EmitHeldSetter(module, type, "set_Name", module.TypeSystem.String)
        };
        // Shapes.Defaulted gets the new parameter types, float and bool. The one value, false,
        // fills the trailing bool the old one-argument call has no place for: Get12HourTime(t) is
        // answered as Get12HourTime(t, false).
        yield return Shapes.Defaulted("Il2CppScheduleOne.GameTime.TimeManager", "Get12HourTime",
            new[] { "System.Single", "System.Boolean" }, new object[] { false },
            "0.4.8 gave Get12HourTime a trailing hideTrailingZeros, default false, and the body is otherwise " +
            "0.4.7's (TimeManager.cs:469 on 0.4.7f12, :534 on 0.4.8f4)");
        // The old GetJSON() takes no argument; EmitItemSetJson calls GetJson(true).
        yield return new Bridge
        {
            Assembly = "Assembly-CSharp", DeclaringType = "Il2CppScheduleOne.Persistence.Datas.ItemSet",
            OldName = "GetJSON", ParameterCount = 0,
            Because = "0.4.7's GetJSON() was JsonUtility.ToJson(this, prettyPrint: true) (ItemSet.cs:25-28 on " +
                      "0.4.7f12); 0.4.8's GetJson(prettyPrint = true) is the same call (ItemSet.cs:25-28 on 0.4.8f4)",
            Emit = EmitItemSetJson
        };
        // EmitExitToMenu passes autoLoadSave and preventLeaveLobby through, and only warns about
        // the popup.
        yield return new Bridge
        {
            Assembly = "Assembly-CSharp", DeclaringType = "Il2CppScheduleOne.Persistence.LoadManager",
            OldName = "ExitToMenu", ParameterCount = 3, AllowOverload = true,
            Because = "0.4.7's ExitToMenu(autoLoadSave, mainMenuPopup, preventLeaveLobby) (LoadManager.cs:890 on " +
                      "0.4.7f12) became ExitToMenu(autoLoadSave, stayInLobby) with the same body (LoadManager.cs:895 " +
                      "on 0.4.8f4). The popup has no place in it any more, so a popup passed is named in the " +
                      "console instead of shown",
            Emit = EmitExitToMenu
        };
        // EmitStartGame passes info and false, so neither old flag reaches the game.
        yield return new Bridge
        {
            Assembly = "Assembly-CSharp", DeclaringType = "Il2CppScheduleOne.Persistence.LoadManager",
            OldName = "StartGame", ParameterCount = 3, AllowOverload = true,
            Because = "0.4.7's StartGame(info, allowLoadStacking, allowSaveBackup) (LoadManager.cs:368 on " +
                      "0.4.7f12) became StartGame(info, useTugboat) with the same body (LoadManager.cs:337 on " +
                      "0.4.8f4). 0.4.8 never loads over a loaded game and backs up by the player's setting, so " +
                      "both flags are dropped and the game's own transport is kept",
            Emit = EmitStartGame
        };
        // A rename with one argument: the old steamId64 is passed unchanged as the join code.
        yield return new Bridge
        {
            Assembly = "Assembly-CSharp", DeclaringType = "Il2CppScheduleOne.Persistence.LoadManager",
            OldName = "LoadAsClient", ParameterCount = 1,
            Because = "0.4.7's LoadAsClient(steamId64) (LoadManager.cs:693 on 0.4.7f12) is 0.4.8's JoinGame(joinCode) " +
                      "with the same body (LoadManager.cs:691 on 0.4.8f4); on Steam the join code is the lobby " +
                      "owner's Steam ID (SteamLobbyService.cs:170-177 on 0.4.8f4)",
            Emit = (module, type) => Forwards.EmitForward1(module, type, "LoadAsClient", "JoinGame")
        };
        // Forwards to the DisplayTitle getter. The old method had no parameters, so there is
        // nothing to adapt.
        yield return new Bridge
        {
            Assembly = "Assembly-CSharp", DeclaringType = "Il2CppScheduleOne.Quests.Quest",
            OldName = "GetQuestTitle", ParameterCount = 0,
            Because = "0.4.7's GetQuestTitle returned the quest's title (Quest.cs on 0.4.7f12); 0.4.8 answers it as " +
                      "DisplayTitle, localized (Quest.cs on 0.4.8f4)",
            Emit = (module, type) =>
                Forwards.EmitForward(module, type, "GetQuestTitle", "get_DisplayTitle")
        };
        // Lobby reaches the Steam service through its _lobbyService getter (viaService true). The
        // ILobbyService bridges below cast the receiver itself.
        yield return new Bridge
        {
            Assembly = "Assembly-CSharp", DeclaringType = Networking + "Lobby", OldName = "SetLobbyData",
            ParameterCount = 2,
            Because = "0.4.7's Lobby and ILobbyService wrote and read Steam lobby data for any key " +
                      "(Lobby.cs:153-156, SteamLobbyService.cs:110-130 on 0.4.7f12); 0.4.8 keeps both calls on " +
                      "SteamLobbyService only, private, and uses them for its own lobby state " +
                      "(SteamLobbyService.cs:192-212 on 0.4.8f4). Off Steam there is no lobby data, which is " +
                      "named in the console",
            Emit = (module, lobby) => EmitLobbyData(module, lobby, "SetLobbyData", true)
        };
        yield return new Bridge
        {
            Assembly = "Assembly-CSharp", DeclaringType = Networking + "ILobbyService", OldName = "SetLobbyData",
            ParameterCount = 2,
            Because = "0.4.7's Lobby and ILobbyService wrote and read Steam lobby data for any key " +
                      "(Lobby.cs:153-156, SteamLobbyService.cs:110-130 on 0.4.7f12); 0.4.8 keeps both calls on " +
                      "SteamLobbyService only, private, and uses them for its own lobby state " +
                      "(SteamLobbyService.cs:192-212 on 0.4.8f4). Off Steam there is no lobby data, which is " +
                      "named in the console",
            Emit = (module, service) => EmitLobbyData(module, service, "SetLobbyData", false)
        };
        // GetLobbyData has one parameter, because EmitLobbyData picks the count from the name. It
        // answers null off Steam.
        yield return new Bridge
        {
            Assembly = "Assembly-CSharp", DeclaringType = Networking + "ILobbyService", OldName = "GetLobbyData",
            ParameterCount = 1,
            Because = "0.4.7's Lobby and ILobbyService wrote and read Steam lobby data for any key " +
                      "(Lobby.cs:153-156, SteamLobbyService.cs:110-130 on 0.4.7f12); 0.4.8 keeps both calls on " +
                      "SteamLobbyService only, private, and uses them for its own lobby state " +
                      "(SteamLobbyService.cs:192-212 on 0.4.8f4). Off Steam there is no lobby data, which is " +
                      "named in the console",
            Emit = (module, service) => EmitLobbyData(module, service, "GetLobbyData", false)
        };
    }

    /// <summary>
    /// Builds the old four-parameter constructor. Text.Literal yields a pair whose constructor
    /// belongs to the new text type, and that type's full name is how the target constructor is
    /// recognised.
    /// </summary>
    private static MethodDefinition? EmitMessage(ModuleDefinition module, TypeDefinition message)
    {
        (MethodDefinition? create, MethodDefinition? ctor) = Text.Literal(module);
        // Without the pair, strings cannot be wrapped, so no bridge is built.
        if (ctor == null)
        {
            return null;
        }

        MethodDefinition? inner = null;
        // Scans every constructor and never stops early, so the last instance one with two
        // parameters and the text type first wins.
        foreach (MethodDefinition constructor in message.Methods)
        {
            if (constructor.IsConstructor && !constructor.IsStatic && constructor.Parameters.Count == 2
                && constructor.Parameters[0].ParameterType.FullName == ctor.DeclaringType.FullName)
            {
                inner = constructor;
            }
        }

        // SetEndOfGroup must exist with one parameter, since it is how the old endOfGroup argument
        // is applied.
        MethodDefinition? endOfGroup = Shapes.Method(message, "SetEndOfGroup", 1);
        if (inner == null || endOfGroup == null)
        {
            return null;
        }

        // The old signature is (string, sender type, bool, int). The sender type is copied from
        // the new constructor's second parameter and imported into the module.
        MethodDefinition bridge = Constructor(module);
        bridge.Parameters.Add(new ParameterDefinition("_text", ParameterAttributes.None, module.TypeSystem.String));
        bridge.Parameters.Add(new ParameterDefinition("_type", ParameterAttributes.None,
            module.ImportReference(inner.Parameters[1].ParameterType)));
        bridge.Parameters.Add(new ParameterDefinition("_endOfGroup", ParameterAttributes.None,
            module.TypeSystem.Boolean));
        bridge.Parameters.Add(new ParameterDefinition("_messageId", ParameterAttributes.None,
            module.TypeSystem.Int32));
        ILProcessor il = bridge.Body.GetILProcessor();
        // Trace for new Message("hi", s, true, 7): push this and "hi", wrap "hi" to a literal,
        // push s, call the two-parameter constructor; then push this and true and call
        // SetEndOfGroup. The constructor uses call, not callvirt, because it runs on the object
        // being built.
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Ldarg_1);
        Text.Wrap(module, il, (create, ctor));
        il.Emit(OpCodes.Ldarg_2);
        il.Emit(OpCodes.Call, inner);
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Ldarg_3);
        // Callvirt is used only when the setter is virtual, the same choice every call below
        // makes.
        il.Emit(endOfGroup.IsVirtual ? OpCodes.Callvirt : OpCodes.Call, endOfGroup);
        il.Emit(OpCodes.Ret);
        return bridge;
    }

    private static MethodDefinition? EmitDelayed(ModuleDefinition module, TypeDefinition type, string name,
        int oldCount)
    {
        MethodDefinition? delayed = null;
        foreach (MethodDefinition method in type.Methods)
        {
            if (method.Name == name && !method.IsStatic && method.Parameters.Count == oldCount + 1
                && method.Parameters[1].ParameterType.MetadataType == MetadataType.Single)
            {
                // A second match makes the choice ambiguous, so the whole bridge is refused rather
                // than picking one.
                if (delayed != null)
                {
                    return null;
                }

                delayed = method;
            }
        }

        if (delayed == null)
        {
            return null;
        }

        MethodDefinition bridge = new(name, MethodAttributes.Public | MethodAttributes.HideBySig,
            module.ImportReference(delayed.ReturnType));
        // The parameters are the target's minus the float at index 1: index 0 is copied, then
        // index 2 onward.
        bridge.Parameters.Add(Copy(module, delayed.Parameters[0]));
        for (int i = 2; i < delayed.Parameters.Count; i++)
        {
            bridge.Parameters.Add(Copy(module, delayed.Parameters[i]));
        }

        ILProcessor il = bridge.Body.GetILProcessor();
        // Loads this, the first old argument, 0.0f for the delay, then the remaining old arguments
        // in order, which rebuilds the target's argument order exactly.
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Ldarg, bridge.Parameters[0]);
        il.Emit(OpCodes.Ldc_R4, 0.0f);
        for (int i = 1; i < bridge.Parameters.Count; i++)
        {
            il.Emit(OpCodes.Ldarg, bridge.Parameters[i]);
        }

        il.Emit(delayed.IsVirtual ? OpCodes.Callvirt : OpCodes.Call, delayed);
        il.Emit(OpCodes.Ret);
        return bridge;
    }

    /// <summary>
    /// Builds the old CreateSendableMessage(string) over the overload that takes the text type. The
    /// wrapped string is its only argument, and the result is returned as is.
    /// </summary>
    private static MethodDefinition? EmitCreateSendable(ModuleDefinition module, TypeDefinition conversation)
    {
        (MethodDefinition? create, MethodDefinition? ctor) = Text.Literal(module);
        MethodDefinition? inner = null;
        // With no pair, the loop is skipped and inner stays null, which ends in the null return
        // below.
        if (ctor != null)
        {
            foreach (MethodDefinition method in conversation.Methods)
            {
                if (method.Name == "CreateSendableMessage" && method.Parameters.Count == 1
                    && method.Parameters[0].ParameterType.FullName == ctor.DeclaringType.FullName)
                {
                    inner = method;
                }
            }
        }

        if (inner == null)
        {
            return null;
        }

        MethodDefinition bridge = new("CreateSendableMessage", MethodAttributes.Public | MethodAttributes.HideBySig,
            module.ImportReference(inner.ReturnType))
        {
            Parameters = { new ParameterDefinition("text", ParameterAttributes.None, module.TypeSystem.String) }
        };
        ILProcessor il = bridge.Body.GetILProcessor();
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Ldarg_1);
        Text.Wrap(module, il, (create, ctor));
        il.Emit(inner.IsVirtual ? OpCodes.Callvirt : OpCodes.Call, inner);
        il.Emit(OpCodes.Ret);
        return bridge;
    }

    /// <summary>
    /// Same pattern as EmitMessage without the extra setter: push this, the wrapped text and the
    /// conversation, then call the two-parameter constructor.
    /// </summary>
    private static MethodDefinition? EmitSendableCtor(ModuleDefinition module, TypeDefinition sendable)
    {
        (MethodDefinition? create, MethodDefinition? ctor) = Text.Literal(module);
        MethodDefinition? inner = null;
        if (ctor != null)
        {
            foreach (MethodDefinition constructor in sendable.Methods)
            {
                if (constructor.IsConstructor && !constructor.IsStatic && constructor.Parameters.Count == 2
                    && constructor.Parameters[0].ParameterType.FullName == ctor.DeclaringType.FullName)
                {
                    inner = constructor;
                }
            }
        }

        if (inner == null)
        {
            return null;
        }

        MethodDefinition bridge = Constructor(module);
        bridge.Parameters.Add(new ParameterDefinition("text", ParameterAttributes.None, module.TypeSystem.String));
        // The conversation parameter type is copied from the new constructor's second parameter
        // rather than named.
        bridge.Parameters.Add(new ParameterDefinition("conversation", ParameterAttributes.None,
            module.ImportReference(inner.Parameters[1].ParameterType)));
        ILProcessor il = bridge.Body.GetILProcessor();
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Ldarg_1);
        Text.Wrap(module, il, (create, ctor));
        il.Emit(OpCodes.Ldarg_2);
        il.Emit(OpCodes.Call, inner);
        il.Emit(OpCodes.Ret);
        return bridge;
    }

    private static MethodDefinition? EmitSendableText(ModuleDefinition module, TypeDefinition sendable)
    {
        // The forwarded getter keeps the old name get_Text. A non-string return from
        // GetResolvedText would not match what old callers read, so it is refused.
        MethodDefinition? forward = Forwards.EmitForward(module, sendable, "get_Text", "GetResolvedText");
        if (forward == null || forward.ReturnType.MetadataType != MetadataType.String)
        {
            return null;
        }

        // SpecialName marks the method as an accessor before it is handed to AsProperty.
        forward.Attributes |= MethodAttributes.SpecialName;
        return Forwards.AsProperty(sendable, forward);
    }

    /// <summary>
    /// Old writes of Text become set_ResolvableText(literal value). Both the pair and
    /// that one-argument setter must exist.
    /// </summary>
    private static MethodDefinition? EmitSendableSetText(ModuleDefinition module, TypeDefinition sendable)
    {
        (MethodDefinition? create, MethodDefinition? ctor) = Text.Literal(module);
        MethodDefinition? setter = Shapes.Method(sendable, "set_ResolvableText", 1);
        if (ctor == null || setter == null)
        {
            return null;
        }

        MethodDefinition bridge = new("set_Text",
            MethodAttributes.Public | MethodAttributes.HideBySig | MethodAttributes.SpecialName,
            module.TypeSystem.Void);
        bridge.Parameters.Add(new ParameterDefinition("value", ParameterAttributes.None, module.TypeSystem.String));
        ILProcessor il = bridge.Body.GetILProcessor();
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Ldarg_1);
        Text.Wrap(module, il, (create, ctor));
        il.Emit(setter.IsVirtual ? OpCodes.Callvirt : OpCodes.Call, setter);
        il.Emit(OpCodes.Ret);
        return Forwards.AsProperty(sendable, bridge);
    }

    /// <summary>
    /// The old Response(text, label, callback, flag) becomes the three-parameter constructor on
    /// (literal text, label, callback), followed by set_DisableDefaultResponseBehaviour(flag).
    /// </summary>
    private static MethodDefinition? EmitResponse(ModuleDefinition module, TypeDefinition response)
    {
        (MethodDefinition? create, MethodDefinition? ctor) = Text.Literal(module);
        MethodDefinition? inner = null;
        if (ctor != null)
        {
            foreach (MethodDefinition constructor in response.Methods)
            {
                // The last matching three-parameter constructor with the text type first wins.
                if (constructor.IsConstructor && !constructor.IsStatic && constructor.Parameters.Count == 3
                    && constructor.Parameters[0].ParameterType.FullName == ctor.DeclaringType.FullName)
                {
                    inner = constructor;
                }
            }
        }

        MethodDefinition? flag = Shapes.Method(response, "set_DisableDefaultResponseBehaviour", 1);
        if (inner == null || flag == null)
        {
            return null;
        }

        MethodDefinition bridge = Constructor(module);
        bridge.Parameters.Add(new ParameterDefinition("_text", ParameterAttributes.None, module.TypeSystem.String));
        bridge.Parameters.Add(new ParameterDefinition("_label", ParameterAttributes.None, module.TypeSystem.String));
        // The callback type is copied from the new constructor's third parameter.
        bridge.Parameters.Add(new ParameterDefinition("_callback", ParameterAttributes.None,
            module.ImportReference(inner.Parameters[2].ParameterType)));
        bridge.Parameters.Add(new ParameterDefinition("_disableDefaultResponseBehaviour", ParameterAttributes.None,
            module.TypeSystem.Boolean));
        ILProcessor il = bridge.Body.GetILProcessor();
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Ldarg_1);
        Text.Wrap(module, il, (create, ctor));
        il.Emit(OpCodes.Ldarg_2);
        il.Emit(OpCodes.Ldarg_3);
        il.Emit(OpCodes.Call, inner);
        il.Emit(OpCodes.Ldarg_0);
        // The flag is argument slot four, counting this, which has no short ldarg opcode. It is
        // loaded through Ldarg with its ParameterDefinition, and Cecil encodes the index.
        il.Emit(OpCodes.Ldarg, bridge.Parameters[3]);
        il.Emit(flag.IsVirtual ? OpCodes.Callvirt : OpCodes.Call, flag);
        il.Emit(OpCodes.Ret);
        return bridge;
    }

    /// <summary>
    /// Builds set_propertyName over set__localizedName. The value goes into a new instance of the
    /// backing type as its non-localized string, SetMode is called with 0, and the instance is
    /// stored on this.
    /// </summary>
    private static MethodDefinition? EmitPropertyName(ModuleDefinition module, TypeDefinition property)
    {
        MethodDefinition? backing = Shapes.Method(property, "set__localizedName", 1);
        TypeDefinition? localizable = null;
        try
        {
            // Cecil's Resolve can throw when the assembly holding the parameter type cannot be
            // found. The empty catch leaves localizable null, which later ends in no bridge.
            localizable = backing?.Parameters[0].ParameterType.Resolve();
        }
        catch
        {
        }

        MethodDefinition? constructor = null;
        // A null type is scanned as an empty collection. Otherwise the last instance constructor
        // with no parameters wins.
        foreach (MethodDefinition candidate in localizable?.Methods ?? new Collection<MethodDefinition>())
        {
            if (candidate.IsConstructor && !candidate.IsStatic && candidate.Parameters.Count == 0)
            {
                constructor = candidate;
            }
        }

        MethodDefinition? setText = Shapes.Method(localizable, "SetNonLocalizedString", 1);
        MethodDefinition? setMode = Shapes.Method(localizable, "SetMode", 1);
        // Any missing piece refuses the bridge.
        if (backing == null || constructor == null || setText == null || setMode == null)
        {
            return null;
        }

        MethodDefinition bridge = new("set_propertyName",
            MethodAttributes.Public | MethodAttributes.HideBySig | MethodAttributes.SpecialName,
            module.TypeSystem.Void);
        bridge.Parameters.Add(new ParameterDefinition("value", ParameterAttributes.None, module.TypeSystem.String));
        // The new instance sits in a local because it is used three times: two calls on it and the
        // final store.
        VariableDefinition local = new(module.ImportReference(localizable));
        bridge.Body.Variables.Add(local);
        bridge.Body.InitLocals = true;
        ILProcessor il = bridge.Body.GetILProcessor();
        // Trace for set_propertyName("Barn"): a new instance goes into the local, then
        // local.SetNonLocalizedString("Barn"), local.SetMode(0), and
        // this.set__localizedName(local).
        il.Emit(OpCodes.Newobj, module.ImportReference(constructor));
        il.Emit(OpCodes.Stloc, local);
        il.Emit(OpCodes.Ldloc, local);
        il.Emit(OpCodes.Ldarg_1);
        il.Emit(OpCodes.Callvirt, module.ImportReference(setText));
        il.Emit(OpCodes.Ldloc, local);
        il.Emit(OpCodes.Ldc_I4_0);
        il.Emit(OpCodes.Callvirt, module.ImportReference(setMode));
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Ldloc, local);
        il.Emit(backing.IsVirtual ? OpCodes.Callvirt : OpCodes.Call, backing);
        il.Emit(OpCodes.Ret);
        return Forwards.AsProperty(property, bridge);
    }

    /// <summary>
    /// Builds GetJSON() over GetJson(bool). Only an instance GetJson whose one parameter is a bool
    /// is accepted, and it is called with true.
    /// </summary>
    private static MethodDefinition? EmitItemSetJson(ModuleDefinition module, TypeDefinition set)
    {
        MethodDefinition? inner = Shapes.Method(set, "GetJson", 1);
        if (inner == null || inner.IsStatic || inner.Parameters[0].ParameterType.MetadataType != MetadataType.Boolean)
        {
            return null;
        }

        MethodDefinition bridge = new("GetJSON", MethodAttributes.Public | MethodAttributes.HideBySig,
            module.ImportReference(inner.ReturnType));
        ILProcessor il = bridge.Body.GetILProcessor();
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Ldc_I4_1);
        il.Emit(inner.IsVirtual ? OpCodes.Callvirt : OpCodes.Call, inner);
        il.Emit(OpCodes.Ret);
        return bridge;
    }

    /// <summary>
    /// The old ExitToMenu(autoLoadSave, popup, preventLeaveLobby) calls the two-parameter
    /// ExitToMenu(autoLoadSave, preventLeaveLobby), warning first when a popup was given.
    /// </summary>
    private static MethodDefinition? EmitExitToMenu(ModuleDefinition module, TypeDefinition manager)
    {
        MethodDefinition? inner = null;
        foreach (MethodDefinition method in manager.Methods)
        {
            // The last instance two-parameter ExitToMenu whose second parameter is a bool wins.
            if (method.Name == "ExitToMenu" && !method.IsStatic && method.Parameters.Count == 2
                && method.Parameters[1].ParameterType.MetadataType == MetadataType.Boolean)
            {
                inner = method;
            }
        }

        // The popup parameter needs the nested MainMenuPopup.Data type from this module. Without
        // it the old signature cannot be written, so no bridge is built.
        TypeDefinition? popup = Shapes.Nested(module.GetType("Il2CppScheduleOne.UI.MainMenu.MainMenuPopup"), "Data");
        if (inner == null || popup == null)
        {
            return null;
        }

        MethodDefinition bridge = new("ExitToMenu", MethodAttributes.Public | MethodAttributes.HideBySig,
            module.TypeSystem.Void);
        bridge.Parameters.Add(new ParameterDefinition("autoLoadSave", ParameterAttributes.None,
            module.ImportReference(inner.Parameters[0].ParameterType)));
        bridge.Parameters.Add(new ParameterDefinition("mainMenuPopup", ParameterAttributes.None,
            module.ImportReference(popup)));
        bridge.Parameters.Add(new ParameterDefinition("preventLeaveLobby", ParameterAttributes.None,
            module.TypeSystem.Boolean));
        ILProcessor il = bridge.Body.GetILProcessor();
        // The call sequence starts at without. It is created first so the null-popup branch can
        // jump over the warning to it before it is appended.
        Instruction without = il.Create(OpCodes.Ldarg_0);
        // A null popup makes Brfalse skip the warning. A non-null one falls into the warning and
        // then into the same call.
        il.Emit(OpCodes.Ldarg_2);
        il.Emit(OpCodes.Brfalse, without);
        // If Text.Warn cannot emit the warning, the bridge is dropped.
        if (!Text.Warn(module, il, "[Polyfill] LoadManager.ExitToMenu: this game version has no main menu popup to " +
            "pass on, so the one given is not shown."))
        {
            return null;
        }

        il.Append(without);
        // autoLoadSave and preventLeaveLobby go to the two new parameters in that order; the popup
        // argument is not passed.
        il.Emit(OpCodes.Ldarg_1);
        il.Emit(OpCodes.Ldarg_3);
        il.Emit(inner.IsVirtual ? OpCodes.Callvirt : OpCodes.Call, inner);
        il.Emit(OpCodes.Ret);
        return bridge;
    }

    /// <summary>
    /// Finds the instance two-parameter StartGame whose second parameter is a bool, and calls it
    /// with info and false. allowLoadStacking and allowSaveBackup are accepted and not passed on.
    /// </summary>
    private static MethodDefinition? EmitStartGame(ModuleDefinition module, TypeDefinition manager)
    {
        MethodDefinition? inner = null;
        foreach (MethodDefinition method in manager.Methods)
        {
            if (method.Name == "StartGame" && !method.IsStatic && method.Parameters.Count == 2
                && method.Parameters[1].ParameterType.MetadataType == MetadataType.Boolean)
            {
                inner = method;
            }
        }

        if (inner == null)
        {
            return null;
        }

        MethodDefinition bridge = new("StartGame", MethodAttributes.Public | MethodAttributes.HideBySig,
            module.TypeSystem.Void)
        {
            Parameters =
            {
                new ParameterDefinition("info", ParameterAttributes.None,
                    module.ImportReference(inner.Parameters[0].ParameterType)),
                new ParameterDefinition("allowLoadStacking", ParameterAttributes.None,
                    module.TypeSystem.Boolean),
                new ParameterDefinition("allowSaveBackup", ParameterAttributes.None,
                    module.TypeSystem.Boolean)
            }
        };
        ILProcessor il = bridge.Body.GetILProcessor();
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Ldarg_1);
        il.Emit(OpCodes.Ldc_I4_0);
        il.Emit(inner.IsVirtual ? OpCodes.Callvirt : OpCodes.Call, inner);
        il.Emit(OpCodes.Ret);
        return bridge;
    }

    /// <summary>
    /// Builds SetLobbyData or GetLobbyData over SteamLobbyService's method of the same name. With
    /// viaService the receiver is this._lobbyService (the Lobby case); otherwise it is this (the
    /// ILobbyService case). The receiver is cast to SteamLobbyService through TryCast. A hit calls
    /// the Steam method with the old arguments; a miss warns and returns nothing, or null for
    /// GetLobbyData.
    /// </summary>
    private static MethodDefinition? EmitLobbyData(ModuleDefinition module, TypeDefinition owner, string name,
        bool viaService)
    {
        TypeDefinition? steam = module.GetType("Il2CppScheduleOne.Networking.SteamLobbyService");
        MethodDefinition? getter = viaService ? Shapes.Getter(owner, "_lobbyService") : null;
        TypeDefinition? concrete = viaService ? getter?.ReturnType.Resolve() : owner;
        // The old parameter count comes from the name: 2 for SetLobbyData and 1 otherwise.
        int oldCount = name == "SetLobbyData" ? 2 : 1;
        MethodDefinition? inner = Shapes.Method(steam, name, oldCount);
        // Without the Steam type, the concrete receiver type, the Steam method or, for Lobby, the
        // getter, there is nothing to call.
        if (steam == null || concrete == null || inner == null || (viaService && getter == null))
        {
            return null;
        }

        MethodReference? cast;
        try
        {
            // GenericUp builds the TryCast reference on the concrete type for the Steam type. A
            // throw there is treated like a missing member.
            cast = Shapes.GenericUp(module, concrete, "TryCast", steam);
        }
        catch
        {
            cast = null;
        }

        if (cast == null)
        {
            return null;
        }

        TypeReference ret = module.ImportReference(inner.ReturnType);
        MethodDefinition bridge = new(name, MethodAttributes.Public | MethodAttributes.HideBySig, ret);
        foreach (ParameterDefinition parameter in inner.Parameters)
        {
            bridge.Parameters.Add(Copy(module, parameter));
        }

        // The cast result is kept in a local because it is tested and then loaded again at the hit
        // label.
        VariableDefinition typed = new(module.ImportReference(steam));
        bridge.Body.Variables.Add(typed);
        bridge.Body.InitLocals = true;

        ILProcessor il = bridge.Body.GetILProcessor();
        // Both labels are created up front and appended later: miss marks the warning path and
        // hit marks the call path.
        Instruction miss = il.Create(OpCodes.Nop);
        Instruction hit = il.Create(OpCodes.Ldloc, typed);
        il.Emit(OpCodes.Ldarg_0);
        if (viaService)
        {
            il.Emit(OpCodes.Call, getter!);
            il.Emit(OpCodes.Dup);
            Instruction has = il.Create(OpCodes.Callvirt, cast);
            il.Emit(OpCodes.Brtrue, has);
            il.Emit(OpCodes.Pop);
            il.Emit(OpCodes.Br, miss);
            il.Append(has);
        }
        else
        {
            // ILobbyService case: this is cast directly, with no null test.
            il.Emit(OpCodes.Callvirt, cast);
        }

        // The result is stored, then loaded again for the test. A non-null result jumps to hit
        // with the local set; a null result falls into the warning.
        il.Emit(OpCodes.Stloc, typed);
        il.Emit(OpCodes.Ldloc, typed);
        il.Emit(OpCodes.Brtrue, hit);
        il.Append(miss);
        if (!Text.Warn(module, il, $"[Polyfill] {owner.Name}.{name}: the game is not on a Steam lobby, and only " +
            "the Steam lobby keeps lobby data on this game version."))
        {
            return null;
        }

        // Off the Steam lobby, a string result is answered as null and a void one returns nothing.
        // Any other return type has no value to give, so the bridge is refused.
        if (ret.MetadataType == MetadataType.String)
        {
            il.Emit(OpCodes.Ldnull);
        }
        else if (ret.MetadataType != MetadataType.Void)
        {
            return null;
        }

        il.Emit(OpCodes.Ret);

        // Call path: push the Steam instance from the local, then each old argument in order, then
        // call the Steam method and return its result.
        il.Append(hit);
        foreach (ParameterDefinition parameter in bridge.Parameters)
        {
            il.Emit(OpCodes.Ldarg, parameter);
        }

        il.Emit(inner.IsVirtual ? OpCodes.Callvirt : OpCodes.Call, inner);
        il.Emit(OpCodes.Ret);
        return bridge;
    }

    /// <summary>
    /// A public instance constructor shell, with the SpecialName and RTSpecialName flags a ".ctor"
    /// must carry. Every caller here chains to an existing constructor on this before doing
    /// anything else.
    /// </summary>
    private static MethodDefinition Constructor(ModuleDefinition module) => new(".ctor",
        MethodAttributes.Public | MethodAttributes.HideBySig | MethodAttributes.SpecialName
        | MethodAttributes.RTSpecialName, module.TypeSystem.Void);

    /// <summary>
    /// Keeps the name and type but not the attributes, so Optional and default-value markers of the
    /// source parameter are not carried over. The type is imported into the target module.
    /// </summary>
    private static ParameterDefinition Copy(ModuleDefinition module, ParameterDefinition parameter) =>
        new(parameter.Name, ParameterAttributes.None, module.ImportReference(parameter.ParameterType));

    /// <summary>
    /// A parameterless SpecialName instance getter whose body returns true. It is used where the
    /// reason text gives true as the answer old readers got.
    /// </summary>
    private static MethodDefinition EmitTrue(ModuleDefinition module, string name)
    {
        MethodDefinition method = new(name,
            MethodAttributes.Public | MethodAttributes.HideBySig | MethodAttributes.SpecialName,
            module.TypeSystem.Boolean);
        ILProcessor il = method.Body.GetILProcessor();
        il.Emit(OpCodes.Ldc_I4_1);
        il.Emit(OpCodes.Ret);
        return method;
    }
}
