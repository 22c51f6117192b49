// What the stand-ins were handed on the device's behalf (an opened URL, a scheduled notification,
// a composed mail, a series drawn, an analytics event), kept so that the host can print it and a
// test can read it.
using System;
using System.Collections.Generic;

namespace StandIn
{
    public static class Kept
    {
        public struct Item
        {
            public string Kind;
            public string Text;
            public override string ToString() { return Kind + ": " + Text; }
        }

        public static readonly List<Item> Items = new List<Item>();

        /// <summary>Raised for each item kept, so that the host can print it as it happens.</summary>
        public static event Action<Item> Added;

        public static void Keep(string kind, string text)
        {
            Item item = new Item { Kind = kind, Text = text };
            lock (Items)
                Items.Add(item);
            Added?.Invoke(item);
        }

        public static List<string> Of(string kind)
        {
            List<string> found = new List<string>();
            lock (Items)
                foreach (Item item in Items)
                    if (item.Kind == kind)
                        found.Add(item.Text);
            return found;
        }

        public static void Reset()
        {
            lock (Items)
                Items.Clear();
        }
    }
}
