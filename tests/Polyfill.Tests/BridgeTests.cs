/*
 * Runs a patched game once, then calls the old member shapes on the patched types, mostly through
 * dynamic or reflection, checking that each reaches the member or state it should. Delegates put
 * into static slot fields play the part of held members' behaviour, and the warning list on the
 * patched Console shows when a bridge complains. Slots and the warning list are shared, so tests
 * clear the slots they set and lock the list.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Polyfill.Tests
{
    // Each job: an old call on the patched stand-in, checked at the new member.
    public class BridgeTests
    {
        /// <summary>
        /// Built once, on first use of the class, and shared by every test.
        /// </summary>
        static readonly Game Patched = Start();

        static Game Start()
        {
            var game = new Game();
            game.Run();
            return game;
        }

        /// <summary>
        /// Slots are static fields named &lt;polyfill&gt; plus the accessor name, hence
        /// SetValue(null, ...) below.
        /// </summary>
        static FieldInfo Slot(string type, string name) => Patched.Type(type).GetField("<polyfill>" + name);

        static dynamic Literal(string text) => Patched.Type("Il2CppScheduleOne.Messaging.Arg+Literal").GetMethod("Create").Invoke(null, new object[] { text });

        /// <summary>
        /// Read through reflection from the patched Console type. In the shown code the list only
        /// grows, so tests compare counts taken before and after.
        /// </summary>
        static List<string> Warnings => (List<string>)Patched.Type("Il2CppScheduleOne.Console").GetProperty("Warnings").GetValue(null);

        [Fact]
        public void HeldSettersPassTheValueToTheSlotAndDoNothingWithoutOne()
        {
            foreach (var (type, name, value) in new (string, string, string)[]
            {
                ("Il2CppScheduleOne.Dialogue.DialogueController", "GenericDialogue", "Il2CppScheduleOne.Dialogue.DialogueContainer"),
                ("Il2CppScheduleOne.NPCs.Behaviour.ConsumeProductBehaviour", "onConsumeDone", null),
                ("Il2CppScheduleOne.Core.Items.Framework.BaseItemDefinition", "Name", "name"),
                ("Il2CppScheduleOne.Core.Items.Framework.BaseItemDefinition", "Description", "description"),
                ("Il2CppScheduleOne.Effects.Effect", "Name", "name"),
            })
            {
                var owner = Patched.New(type);
                var property = Patched.Type(type).GetProperty(name);
                // A null value asks for a fresh instance of the property type, a dotted name for a
                // new object of that patched type; anything else is passed as a string.
                object given = value == null ? Activator.CreateInstance(property.PropertyType) : value.Contains('.') ? Patched.New(value) : value;
                // With no slot set, this write must simply not throw.
                property.SetValue(owner, given);
                var slot = Slot(type, "set_" + name);
                (object, object) held = default;
                // The slot delegate records owner and value, and the second write must hand both
                // to it.
                slot.SetValue(null, (Action<object, object>)((o, v) => held = (o, v)));
                property.SetValue(owner, given);
                // The slot is cleared before asserting, so later tests start without one even if
                // the assert fails.
                slot.SetValue(null, null);
                Assert.Equal(((object)owner, given), held);
            }
        }

        [Fact]
        public void HeldGettersAnswerFromTheSlotAndNullWithoutOne()
        {
            foreach (var (type, name) in new[]
            {
                ("Il2CppScheduleOne.NPCs.Framework.Appearance", "AvatarSettings"),
                ("Il2CppScheduleOne.NPCs.Behaviour.ConsumeProductBehaviour", "onConsumeDone"),
            })
            {
                var owner = Patched.New(type);
                var property = Patched.Type(type).GetProperty(name);
                // No slot is set yet, so the getter answers null.
                Assert.Null(property.GetValue(owner));
                var value = Activator.CreateInstance(property.PropertyType);
                var slot = Slot(type, "get_" + name);
                // The delegate answers value only for this owner, so a match shows the getter
                // passed its own instance.
                slot.SetValue(null, (Func<object, object>)(o => o == owner ? value : null));
                Assert.Same(value, property.GetValue(owner));
                slot.SetValue(null, null);
            }
        }

        [Fact]
        public void HeldForwardsReachTheNewMembers()
        {
            var behaviour = Patched.New("Il2CppScheduleOne.NPCs.Behaviour.ConsumeProductBehaviour");
            var product = Patched.New("Il2CppScheduleOne.Product.ProductItemInstance");
            // The old SendProduct(product, bool) must arrive as SetProduct_Server with both
            // arguments.
            behaviour.SendProduct(product, true);
            Assert.Same(product, behaviour.Product.Item1);
            Assert.True(behaviour.Product.Item2);

            var eyes = Patched.New("Il2CppScheduleOne.AvatarFramework.EyeController");
            // The colour is made through the parameter type of SetEyeballColor, so it is the Color
            // the patched assembly uses, here (1, 0, 0, 1).
            var red = Activator.CreateInstance(Patched.Type("Il2CppScheduleOne.AvatarFramework.EyeController").GetMethod("SetEyeballColor").GetParameters()[0].ParameterType, 1f, 0f, 0f, 1f);
            // SetEyeballTint(color, true) must reach SetEyeballColor with emission 0.115 and
            // setDefault true.
            eyes.SetEyeballTint((dynamic)red, true);
            Assert.Equal(red, eyes.EyeballColor.Item1);
            Assert.Equal(0.115f, eyes.EyeballColor.Item2);
            Assert.True(eyes.EyeballColor.Item3);
            eyes.ForceBlink();
            // ForceBlink must call Blink exactly once.
            Assert.Equal(1, eyes.Blinks);
        }

        [Fact]
        public void NpcFullNameIsEmptyUntilNpcDataIsSet()
        {
            var npc = Patched.New("Il2CppScheduleOne.NPCs.NPC");
            npc.FirstName = "Ada";
            npc.LastName = "Byron";
            // Without NPCData the name is empty even though both parts are set, the same behaviour
            // as the getter EmitNpcName builds.
            Assert.Equal("", npc.FullName);
            npc.NPCData = Patched.New("Il2CppScheduleOne.NPCs.NPCData");
            Assert.Equal("Ada Byron", npc.FullName);
        }

        [Fact]
        public void MessagesTakeStringsAsLiterals()
        {
            // Value 1 is Other in ESenderType.
            var sender = Enum.ToObject(Patched.Type("Il2CppScheduleOne.Messaging.Message+ESenderType"), 1);
            // Old four-argument constructor: the string becomes a literal and the bool sets
            // EndOfGroup; the 7 is not checked.
            var message = Patched.New("Il2CppScheduleOne.Messaging.Message", "hi", sender, true, 7);
            Assert.Equal("hi", message.Text.Arg.Resolve());
            Assert.Equal(sender, message.Sender);
            Assert.True(message.EndOfGroup);

            var conversation = Patched.New("Il2CppScheduleOne.Messaging.MSGConversation");
            // Old three-argument SendMessage: delay comes in as 0, while notify and network pass
            // through.
            conversation.SendMessage(message, true, false);
            Assert.Equal((object)message, conversation.Sent.Item1);
            Assert.Equal((0f, true, false), (conversation.Sent.Item2, conversation.Sent.Item3, conversation.Sent.Item4));
            var manager = Patched.New("Il2CppScheduleOne.Messaging.MessagingManager");
            // Here the conversation id passes through, again with delay 0.
            manager.SendMessage_Server(message, true, "id");
            Assert.Equal((0f, true, "id"), (manager.Sent.Item2, manager.Sent.Item3, manager.Sent.Item4));

            // A plain string is accepted and wrapped, so it resolves back unchanged.
            var created = conversation.CreateSendableMessage("yes");
            Assert.Equal("yes", created.GetResolvedText());
            Assert.Same(conversation, created.Conversation);
            var sendable = Patched.New("Il2CppScheduleOne.Messaging.SendableMessage", "no", conversation);
            // Text reads the resolved string, and writing it stores a new literal.
            Assert.Equal("no", sendable.Text);
            sendable.Text = "maybe";
            Assert.Equal("maybe", sendable.ResolvableText.Arg.Resolve());

            Action chosen = () => { };
            // The trailing true must land in DisableDefaultResponseBehaviour.
            var response = Patched.New("Il2CppScheduleOne.Messaging.Response", "text", "label", chosen, true);
            Assert.Equal("text", response.Text.Arg.Resolve());
            Assert.Equal("label", response.Label);
            Assert.Same(chosen, response.OnChosen);
            Assert.True(response.DisableDefaultResponseBehaviour);
        }

        [Fact]
        public void SaveablesIgnoreHasChangedWritesAndReadTrue()
        {
            foreach (var type in new[] { "Il2CppScheduleOne.Economy.Customer", "Il2CppScheduleOne.Messaging.MSGConversation", "Il2CppScheduleOne.NPCs.NPC",
                "Il2CppScheduleOne.Product.ProductDefinition", "Il2CppScheduleOne.Property.Property", "Il2CppScheduleOne.Quests.Quest",
                "Il2CppScheduleOne.Storage.WorldStorageEntity", "Il2CppScheduleOne.Trash.TrashGenerator", "Il2CppScheduleOne.UI.Shop.ShopInterface",
                "Il2CppScheduleOne.Vehicles.LandVehicle" })
            {
                var saveable = Patched.New(type);
                // For each of these ten types, a write of false is ignored and the read answers
                // true.
                saveable.HasChanged = false;
                Assert.True(saveable.HasChanged);
            }
            // Called only to show that it runs without throwing.
            Patched.New("Il2CppScheduleOne.NPCs.NPC").InitializeSaveable();
        }

        [Fact]
        public void InteractionMembersReachTheirNewNames()
        {
            var interactable = Patched.New("Il2CppScheduleOne.Interaction.InteractableObject");
            var type = Enum.ToObject(Patched.Type("Il2CppScheduleOne.Interaction.InteractableObject+EInteractionType"), 1);
            // SetInteractionType must set the interactionType property.
            interactable.SetInteractionType((dynamic)type);
            Assert.Equal(type, interactable.interactionType);
            // message and _currentMessage hold one value, readable and writable through either
            // name.
            interactable.message = "Open";
            Assert.Equal("Open", interactable._currentMessage);
            interactable._currentMessage = "Close";
            Assert.Equal("Close", interactable.message);

            var manager = Patched.New("Il2CppScheduleOne.Interaction.InteractionManager");
            // LayerMask is a struct, so the copy is changed and assigned back;
            // Interaction_SearchMask must then read the same mask.
            var mask = manager.InteractionMask;
            mask.value = 5;
            manager.InteractionMask = mask;
            Assert.Equal(5, manager.Interaction_SearchMask.value);
        }

        [Fact]
        public void PropertyNameIsWrittenNonLocalizedAndDemoIsAlwaysAvailable()
        {
            var property = Patched.New("Il2CppScheduleOne.Property.Property");
            // The old propertyName setter must store the text as the non-localized string, and
            // reading propertyName back gives the same text.
            property.propertyName = "Barn";
            Assert.Equal("Barn", property._localizedName.NonLocalizedString);
            Assert.Equal("Barn", property.propertyName);
            // AvailableInDemo ignores writes and reads true.
            property.AvailableInDemo = false;
            Assert.True(property.AvailableInDemo);
        }

        [Fact]
        public void DroppedArgumentsAreFilledAsTheBridgesSay()
        {
            var time = Patched.Type("Il2CppScheduleOne.GameTime.TimeManager");
            // The one-float overload is picked by reflection, and hideTrailingZeros arrives as
            // false.
            time.GetMethod("Get12HourTime", new[] { typeof(float) }).Invoke(null, new object[] { 13.5f });
            Assert.Equal((13.5f, false), time.GetProperty("Asked").GetValue(null));

            var set = Patched.New("Il2CppScheduleOne.Persistence.Datas.ItemSet");
            // GetJSON() must call GetJson with prettyPrint true.
            set.GetJSON();
            Assert.True(set.PrettyPrint);

            var load = Patched.New("Il2CppScheduleOne.Persistence.LoadManager");
            var info = Patched.New("Il2CppScheduleOne.Persistence.SaveInfo");
            // The old three-argument StartGame becomes StartGame(info, false), so useTugboat is
            // false whatever is passed.
            load.StartGame(info, true, true);
            Assert.Same(info, load.Started.Item1);
            Assert.False(load.Started.Item2);
            // LoadAsClient passes its code on to JoinGame.
            load.LoadAsClient("7656");
            Assert.Equal("7656", load.Joined);

            var quest = Patched.New("Il2CppScheduleOne.Quests.Quest");
            quest.DisplayTitle = "Welcome";
            // GetQuestTitle reads DisplayTitle.
            Assert.Equal("Welcome", quest.GetQuestTitle());
        }

        [Fact]
        public void ExitToMenuWarnsOnlyOfAPopup()
        {
            // Both warning tests lock the shared list, so their before and after counts see only
            // their own warnings.
            lock (Warnings)
            {
                // The overload is found by exact parameter types, because LoadManager also has an
                // ExitToMenu taking two bools.
                var exit = Patched.Type("Il2CppScheduleOne.Persistence.LoadManager").GetMethod("ExitToMenu", new[] { typeof(bool), Patched.Type("Il2CppScheduleOne.UI.MainMenu.MainMenuPopup+Data"), typeof(bool) });
                var load = Patched.New("Il2CppScheduleOne.Persistence.LoadManager");
                var before = Warnings.Count;
                // A null popup must exit with the two bools and log nothing.
                exit.Invoke(load, new object[] { true, null, false });
                Assert.Equal((true, false), load.Exited);
                Assert.Equal(before, Warnings.Count);
                // With a popup it still exits with the bools, and the warning at index before
                // names ExitToMenu.
                exit.Invoke(load, new object[] { false, Patched.New("Il2CppScheduleOne.UI.MainMenu.MainMenuPopup+Data"), true });
                Assert.Equal((false, true), load.Exited);
                Assert.Contains("ExitToMenu", Warnings[before]);
            }
        }

        [Fact]
        public void LobbyDataReachesTheSteamLobbyOnlyAndWarnsOffIt()
        {
            lock (Warnings)
            {
                var service = Patched.Type("Il2CppScheduleOne.Networking.ILobbyService");
                // Taken from the ILobbyService base, so invoking it on a SteamLobbyService shows
                // the call reaching that service's own data.
                var set = service.GetMethod("SetLobbyData");
                var get = service.GetMethod("GetLobbyData");
                var steam = Patched.New("Il2CppScheduleOne.Networking.SteamLobbyService");
                set.Invoke(steam, new object[] { "k", "v" });
                Assert.Equal("v", get.Invoke(steam, new object[] { "k" }));
                var lobby = Patched.New("Il2CppScheduleOne.Networking.Lobby");
                lobby._lobbyService = steam;
                // Lobby.SetLobbyData goes through _lobbyService.
                lobby.SetLobbyData("k", "w");
                Assert.Equal("w", steam.Data["k"]);

                var before = Warnings.Count;
                // A plain ILobbyService is not Steam: set and get each warn, and get answers null.
                // With no service, the lobby's set warns too, for three warnings in all, and the
                // Steam data keeps w.
                var other = Patched.New("Il2CppScheduleOne.Networking.ILobbyService");
                set.Invoke(other, new object[] { "k", "v" });
                Assert.Null(get.Invoke(other, new object[] { "k" }));
                lobby._lobbyService = null;
                lobby.SetLobbyData("k", "x");
                Assert.Equal(before + 3, Warnings.Count);
                Assert.Equal("w", steam.Data["k"]);
            }
        }
    }
}
