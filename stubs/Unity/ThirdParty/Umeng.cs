// Stand-in for the Umeng analytics service: prints each event it would send.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Umeng
{
    public class Analytics
    {
        protected static void Send(string line) { Engine.Write("[Analytics] " + line); }

        public static void StartWithAppKeyAndChannelId(string appKey, string channelId) { Send("start " + appKey + " " + channelId); }
        public static void PageBegin(string pageName) { Send("page begin " + pageName); }
        public static void PageEnd(string pageName) { Send("page end " + pageName); }

        public static void Event(string eventId, Dictionary<string, string> attributes)
        {
            Send("event " + eventId + " {" + string.Join(", ", attributes.Select(a => a.Key + "=" + a.Value)) + "}");
        }
    }

    public class GA : Analytics
    {
        public static void ProfileSignIn(string userId) { Send("profile sign in " + userId); }
        public static void ProfileSignOff() { Send("profile sign off"); }
    }
}
