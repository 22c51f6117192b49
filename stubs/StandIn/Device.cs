// Stand-in for the user at the device: a picker, camera or gallery asks for a value, and the
// host's `give VALUE` (or a test) answers it through the callback the plug-in would call.
using System;
using System.Collections.Generic;

namespace StandIn
{
    public static class Device
    {
        class Question
        {
            public string What;
            public Action<string> Answer;
        }

        static readonly List<Question> s_waiting = new List<Question>();
        static readonly Queue<string> s_given = new Queue<string>();

        /// <summary>What the device is waiting for the user to hand back, oldest first.</summary>
        public static IEnumerable<string> Waiting
        {
            get { foreach (Question q in s_waiting) yield return q.What; }
        }

        /// <summary>A plug-in asks the user for a value; answered now if one was given ahead.</summary>
        public static void Ask(string what, Action<string> answer)
        {
            if (s_given.Count > 0)
            {
                answer(s_given.Dequeue());
                return;
            }
            s_waiting.Add(new Question { What = what, Answer = answer });
            Kept.Keep("ask", what);
        }

        /// <summary>The user hands back a value: it answers the oldest question, or waits for the next.</summary>
        public static void Give(string value)
        {
            if (s_waiting.Count == 0)
            {
                s_given.Enqueue(value);
                return;
            }
            Question q = s_waiting[0];
            s_waiting.RemoveAt(0);
            q.Answer(value);
        }

        /// <summary>A plug-in stops asking (a picker hidden, a camera stopped): its open questions go.</summary>
        public static void Withdraw(string what)
        {
            s_waiting.RemoveAll(q => q.What == what);
        }

        /// <summary>The user's finger is on the screen: while a tap's handler runs.</summary>
        public static bool Touching { get; private set; }

        /// <summary>A tap: the handler runs with the finger down, which lifts after it.</summary>
        public static object Touch(Func<object> handler)
        {
            Touching = true;
            try
            {
                return handler();
            }
            finally
            {
                Touching = false;
            }
        }

        /// <summary>Drops every open question and given value (a new start).</summary>
        public static void Reset()
        {
            s_waiting.Clear();
            s_given.Clear();
        }
    }
}
