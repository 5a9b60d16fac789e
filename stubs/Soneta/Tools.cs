// Stand-in for enova365: Soneta.Tools, text helpers and conditions.
namespace Soneta.Tools
{
    public static class CoreTools
    {
        /// <summary>Text that is not translated: the text as it is.</summary>
        public static string TranslateIgnore(string text) => text;
    }

    public static class Bool
    {
        /// <summary>A condition on a value, such as a day.</summary>
        public class Item
        {
            private readonly Func<object, bool> condition;

            public Item(Func<object, bool> condition) => this.condition = condition;
            internal bool Holds(object value) => condition(value);
        }

        /// <summary>Whether every item holds for the value.</summary>
        public static bool Evaluate(object value, Item[] items) => items.All(i => i.Holds(value));
    }
}
