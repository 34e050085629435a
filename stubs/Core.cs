// Stand-in for the game's API (Mount & Blade II: Bannerlord), written from MarshalMod's calls: not the game.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Library;
using TaleWorlds.Localization;

namespace TaleWorlds.Core
{
    public abstract class GameType { }

    public interface IGameStarter { }

    public class Game
    {
        public Game(GameType gameType) { GameType = gameType; }
        public GameType GameType { get; }
    }

    public class InformationMessage
    {
        public InformationMessage(string information) { Information = information; }
        /// <summary>
        /// The colour is dropped and the text goes to the console, whereas the game shows the
        /// message in colour in its on-screen log.
        /// </summary>
        public InformationMessage(string information, Color color) : this(information) { }
        public string Information { get; }
    }

    public static class InformationManager
    {
        public static void DisplayMessage(InformationMessage message) => Console.WriteLine(message.Information);
    }

    public static class MBRandom
    {
        private static readonly Random Random = new Random();
        public static float RandomFloat => (float)Random.NextDouble();
        public static float RandomFloatRanged(float max) => RandomFloat * max;
    }

    public class ImageIdentifier { }

    public class StatExplainer { }
}

namespace TaleWorlds.Library
{
    public struct Color { }

    public static class Colors
    {
        public static readonly Color Green = new Color();
    }

    public static class MathF
    {
        public static float Clamp(float value, float minValue, float maxValue) => Math.Min(Math.Max(value, minValue), maxValue);
    }

    public static class Extensions
    {
        public static T MaxBy<T>(this IEnumerable<T> source, Func<T, float> selector) => source.OrderByDescending(selector).First();
    }
}

namespace TaleWorlds.Localization
{
    public class TextObject
    {
        private readonly string _text;
        private readonly Dictionary<string, object> _variables = new Dictionary<string, object>();

        /// <summary>
        /// The stub only strips a leading {=id} tag and keeps the text after it, so it never
        /// translates, unlike the game, which looks the id up in the active language.
        /// </summary>
        public TextObject(string text) { _text = Regex.Replace(text, @"^\{=[^}]*\}", ""); }

        public void SetTextVariable(string tag, object variable) { _variables[tag] = variable; }

        public override string ToString() =>
            Regex.Replace(_text, @"\{([\w.]+)\}", match => _variables.TryGetValue(match.Groups[1].Value, out object variable) ? variable.ToString() : match.Value);
    }
}

namespace Helpers
{
    public static class StringHelpers
    {
        public static void SetCharacterProperties(string tag, CharacterObject character, TextObject textObject = null, TextObject parent = null)
        {
            textObject?.SetTextVariable(tag + ".NAME", character.Name);
            parent?.SetTextVariable(tag + ".NAME", character.Name);
        }
    }
}

namespace TaleWorlds.SaveSystem
{
    public class SaveableClassAttribute : Attribute
    {
        public SaveableClassAttribute(int saveId) { }
    }

    public class SaveableFieldAttribute : Attribute
    {
        public SaveableFieldAttribute(int localSaveId) { }
    }

    public abstract class SaveableTypeDefiner
    {
        internal readonly List<Type> DefinedTypes = new List<Type>();

        protected SaveableTypeDefiner(int saveBaseId) { }
        protected internal virtual void DefineClassTypes() { }
        protected internal virtual void DefineBasicTypes() { }
        protected void AddClassDefinition(Type type, int saveId) { DefinedTypes.Add(type); }
    }
}
