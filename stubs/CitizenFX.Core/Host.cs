// Stand-in for FiveM itself: one server and several players' clients in one process. It holds what FiveM keeps
// (the resource folder, the players, their scripts, commands and NUI callbacks, the ACE grants) and the few
// members that play FiveM's part: start a script, type a command, post the NUI page, see a player's screen.
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CitizenFX.Core
{
    public static class Host
    {
        public static string Resources;    // the folder that holds the resource folders
        public static readonly List<Player> Players = new List<Player>();
        internal static readonly List<BaseScript> Server = new List<BaseScript>();
        internal static readonly HashSet<(string, string)> Aces = new HashSet<(string, string)>();    // (player handle, ACE object) pairs
        internal static readonly AsyncLocal<Player> Current = new AsyncLocal<Player>();    // whose script runs, null for the server

        public static event Action<Player, string> Shown;

        public static void Reset(string resources)
        {
            Resources = resources;
            Players.Clear();
            Server.Clear();
            Aces.Clear();
        }

        public static void Grant(string handle, string aceObject) => Aces.Add((handle, aceObject));

        public static void Start(BaseScript script) => Server.Add(script);

        public static Player AddPlayer(string handle)
        {
            var player = new Player(handle);
            Players.Add(player);
            player.Start(new Chat());
            return player;
        }

        internal static void Show(Player player, string line)
        {
            if (player != null)
            {
                lock (player.Seen) player.Seen.Add(line);
            }
            Shown?.Invoke(player, line);
        }

        internal static void Run(Player player, Action action)
        {
            var before = Current.Value;
            Current.Value = player;
            try
            {
                action();
            }
            finally
            {
                Current.Value = before;
            }
        }
    }

    public class Player
    {
        internal readonly List<BaseScript> Scripts = new List<BaseScript>();
        internal readonly Dictionary<string, Delegate> Commands = new Dictionary<string, Delegate>();
        internal readonly HashSet<string> NuiCallbacks = new HashSet<string>();

        internal Player(string handle)
        {
            Handle = handle;
        }

        public string Handle { get; }

        // What this player's screen has shown: NUI messages, focus, chat, the NUI callbacks' answers, Debug lines.
        public List<string> Seen { get; } = new List<string>();

        public void TriggerEvent(string eventName, params object[] args)
        {
            foreach (var script in Scripts)
            {
                script.Raise(eventName, null, args);
            }
        }

        // Starts a client script for this player; the task ends when the script has no Tick handler left.
        public Task Start(BaseScript script)
        {
            script.Owner = this;
            Scripts.Add(script);
            return script.RunTicks();
        }

        public void Type(string line)
        {
            var raw = line.TrimStart('/');
            var words = raw.Split(' ');
            Delegate command;
            if (Commands.TryGetValue(words[0], out command))
            {
                Host.Run(this, () => command.DynamicInvoke(int.Parse(Handle), words.Skip(1).ToList<object>(), raw));
            }
        }

        public void Post(string callbackType, IDictionary<string, object> data)
        {
            if (NuiCallbacks.Contains(callbackType))
            {
                TriggerEvent("__cfx_nui:" + callbackType, data, new CallbackDelegate(answer => Host.Show(this, "callback " + JsonConvert.SerializeObject(answer))));
            }
        }
    }

    // Stand-in for FiveM's chat resource: shows each chat:addMessage on the player's screen.
    class Chat : BaseScript
    {
        [EventHandler("chat:addMessage")]
        void AddMessage(object message) => Host.Show(Owner, "chat " + JsonConvert.SerializeObject(message));
    }
}
