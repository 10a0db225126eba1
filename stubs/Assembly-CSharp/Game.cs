// Stand-in for the game's Assembly-CSharp, in the new shape the bridges search for: fields appear as
// properties, interfaces as classes over a base with the generic TryCast. Members keep what they are
// given so that a caller can see it, and do nothing more. The game itself is a host these machines lack.
using System;
using System.Collections.Generic;
using Il2CppScheduleOne.Core.Localization;
using Il2CppScheduleOne.Messaging;
using Il2CppScheduleOne.Persistence;
using Il2CppScheduleOne.Product;
using UnityEngine;

namespace Il2CppSystem
{
    public class Object
    {
        /// <summary>
        /// This TryCast is a plain managed as-cast. Il2CppInterop's TryCast checks the class of the
        /// native object instead, though both give null when the cast fails.
        /// </summary>
        public T TryCast<T>() where T : class => this as T;
    }

    public class String : Object
    {
        public string Text { get; private set; }

        /// <summary>
        /// Only string-to-String conversion exists here, whereas Il2CppInterop's
        /// Il2CppSystem.String also converts implicitly back to string.
        /// </summary>
        public static implicit operator String(string text) => new String { Text = text };

        public override string ToString() => Text;
    }
}

namespace Il2CppScheduleOne
{
    public static class Console
    {
        public static List<string> Warnings { get; } = new List<string>();

        public static void LogWarning(Il2CppSystem.Object message, Il2CppSystem.Object context) => Warnings.Add(message?.ToString());
    }
}

namespace Il2CppScheduleOne.Dialogue
{
    public class DialogueContainer
    {
    }

    public class DialogueController
    {
        public DialogueContainer _genericConversation { get; set; }
    }
}

namespace Il2CppScheduleOne.AvatarFramework
{
    public class AvatarSettings
    {
    }

    public class EyeController
    {
        public (Color color, float emission, bool setDefault) EyeballColor { get; private set; }
        public int Blinks { get; private set; }

        public void SetEyeballColor(Color color, float emission, bool setDefault) => EyeballColor = (color, emission, setDefault);

        public void Blink() => Blinks++;
    }
}

namespace Il2CppScheduleOne.NPCs
{
    public class NPCData
    {
    }

    public class NPC
    {
        public NPCData NPCData { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }
}

namespace Il2CppScheduleOne.NPCs.Framework
{
    public class Appearance
    {
    }
}

namespace Il2CppScheduleOne.NPCs.Behaviour
{
    public class ConsumeProductBehaviour
    {
        public (ProductItemInstance product, bool removeFromInventory) Product { get; private set; }

        public void SetProduct_Server(ProductItemInstance product, bool removeFromInventory) => Product = (product, removeFromInventory);
    }
}

namespace Il2CppScheduleOne.Product
{
    public class ProductItemInstance
    {
    }

    public class ProductDefinition
    {
    }
}

namespace Il2CppScheduleOne.Messaging
{
    public class Arg
    {
        public virtual string Resolve() => null;

        public class Literal : Arg
        {
            public string Text { get; private set; }

            public static Arg Create(string text) => new Literal { Text = text };

            public override string Resolve() => Text;
        }
    }

    public class ResolvableText
    {
        public Arg Arg { get; }

        public ResolvableText(Arg arg) => Arg = arg;
    }

    public class Message
    {
        public enum ESenderType
        {
            Player,
            Other
        }

        public ResolvableText Text { get; }
        public ESenderType Sender { get; }
        public bool EndOfGroup { get; private set; }

        public Message(ResolvableText text, ESenderType sender)
        {
            Text = text;
            Sender = sender;
        }

        public void SetEndOfGroup(bool endOfGroup) => EndOfGroup = endOfGroup;
    }

    public class MSGConversation
    {
        public (Message message, float delay, bool notify, bool network) Sent { get; private set; }

        public void SendMessage(Message message, float delay, bool notify, bool network) => Sent = (message, delay, notify, network);

        public SendableMessage CreateSendableMessage(ResolvableText text) => new SendableMessage(text, this);
    }

    public class MessagingManager
    {
        public (Message message, float delay, bool notify, string conversationId) Sent { get; private set; }

        public void SendMessage_Server(Message message, float delay, bool notify, string conversationId) => Sent = (message, delay, notify, conversationId);
    }

    public class SendableMessage
    {
        public ResolvableText ResolvableText { get; set; }
        public MSGConversation Conversation { get; }

        public SendableMessage(ResolvableText text, MSGConversation conversation)
        {
            ResolvableText = text;
            Conversation = conversation;
        }

        public string GetResolvedText() => ResolvableText?.Arg?.Resolve();
    }

    public class Response
    {
        public ResolvableText Text { get; }
        public string Label { get; }
        public Action OnChosen { get; }
        public bool DisableDefaultResponseBehaviour { get; set; }

        public Response(ResolvableText text, string label, Action onChosen)
        {
            Text = text;
            Label = label;
            OnChosen = onChosen;
        }
    }
}

namespace Il2CppScheduleOne.Economy
{
    public class Customer
    {
    }
}

namespace Il2CppScheduleOne.Property
{
    public class Property
    {
        public LocalizableString _localizedName { get; set; }
        public string PropertyName => _localizedName?.Value;
    }
}

namespace Il2CppScheduleOne.Quests
{
    public class Quest
    {
        public string DisplayTitle { get; set; }
    }
}

namespace Il2CppScheduleOne.Storage
{
    public class WorldStorageEntity
    {
    }
}

namespace Il2CppScheduleOne.Trash
{
    public class TrashGenerator
    {
    }
}

namespace Il2CppScheduleOne.UI.Shop
{
    public class ShopInterface
    {
    }
}

namespace Il2CppScheduleOne.Vehicles
{
    public class LandVehicle
    {
    }
}

namespace Il2CppScheduleOne.Interaction
{
    public class InteractableObject
    {
        public enum EInteractionType
        {
            Key_Press,
            LeftMouse_Click
        }

        public EInteractionType interactionType { get; set; }
        public string _currentMessage { get; set; }
    }

    public class InteractionManager
    {
        public LayerMask InteractionMask { get; set; }
    }
}

namespace Il2CppScheduleOne.Effects
{
    public class Effect
    {
        public string Name { get; }
    }
}

namespace Il2CppScheduleOne.GameTime
{
    public class TimeManager
    {
        public static (float time, bool hideTrailingZeros) Asked { get; private set; }

        public static string Get12HourTime(float time, bool hideTrailingZeros)
        {
            Asked = (time, hideTrailingZeros);
            return null;
        }
    }
}

namespace Il2CppScheduleOne.Persistence.Datas
{
    public class ItemSet
    {
        public bool? PrettyPrint { get; private set; }

        public string GetJson(bool prettyPrint = true)
        {
            PrettyPrint = prettyPrint;
            return null;
        }
    }
}

namespace Il2CppScheduleOne.Persistence
{
    public class SaveInfo
    {
    }

    public class LoadManager
    {
        public (bool autoLoadSave, bool stayInLobby)? Exited { get; private set; }
        public (SaveInfo info, bool useTugboat)? Started { get; private set; }
        public string Joined { get; private set; }

        public void ExitToMenu(bool autoLoadSave = false, bool stayInLobby = false) => Exited = (autoLoadSave, stayInLobby);

        public void StartGame(SaveInfo info, bool useTugboat = false) => Started = (info, useTugboat);

        public void JoinGame(string joinCode) => Joined = joinCode;
    }
}

namespace Il2CppScheduleOne.UI.MainMenu
{
    public class MainMenuPopup
    {
        public class Data
        {
        }
    }
}

namespace Il2CppScheduleOne.Networking
{
    public class ILobbyService : Il2CppSystem.Object
    {
    }

    public class SteamLobbyService : ILobbyService
    {
        public Dictionary<string, string> Data { get; } = new Dictionary<string, string>();

        public void SetLobbyData(string key, string value) => Data[key] = value;

        public string GetLobbyData(string key) => Data.TryGetValue(key, out var value) ? value : null;
    }

    public class Lobby
    {
        public ILobbyService _lobbyService { get; set; }
    }
}
