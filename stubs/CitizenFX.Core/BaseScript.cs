// Stand-in for FiveM's scripting runtime (CitizenFX.Core): the script base and the events between scripts,
// played in one process by Host.cs. Only the members that TelleRen-EAS calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;

namespace CitizenFX.Core
{
    public abstract class BaseScript
    {
        readonly List<Func<Task>> ticks = new List<Func<Task>>();
        internal Player Owner;

        protected BaseScript()
        {
            foreach (var method in GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                foreach (EventHandlerAttribute attribute in method.GetCustomAttributes(typeof(EventHandlerAttribute), true))
                {
                    var types = method.GetParameters().Select(p => p.ParameterType).Concat(new[] { method.ReturnType });
                    EventHandlers[attribute.Name] += method.CreateDelegate(Expression.GetDelegateType(types.ToArray()), this);
                }
            }
        }

        protected EventHandlerDictionary EventHandlers { get; } = new EventHandlerDictionary();

        protected event Func<Task> Tick
        {
            add { ticks.Add(value); }
            remove { ticks.Remove(value); }
        }

        public static Task Delay(int msecs) => Task.Delay(msecs);

        /// <summary>
        /// In this stub the server scripts' handlers run inside this call, before it returns; in
        /// FiveM the event crosses the network and is handled later.
        /// </summary>
        public void TriggerServerEvent(string eventName, params object[] args)
        {
            foreach (var script in Host.Server)
            {
                script.Raise(eventName, Owner, args);
            }
        }

        public static void TriggerClientEvent(string eventName, params object[] args)
        {
            foreach (var player in Host.Players)
            {
                player.TriggerEvent(eventName, args);
            }
        }

        public void TriggerEvent(string eventName, params object[] args) => Owner.TriggerEvent(eventName, args);

        internal void Raise(string eventName, Player source, object[] args)
        {
            EventHandlerEntry entry;
            if (!EventHandlers.TryGetValue(eventName, out entry))
            {
                return;
            }
            Host.Run(Owner, () =>
            {
                foreach (var handler in entry)
                {
                    var rest = new Queue<object>(args);
                    var parameters = handler.Method.GetParameters().Select(p => p.IsDefined(typeof(FromSourceAttribute), false) ? source : rest.Dequeue());
                    try
                    {
                        handler.DynamicInvoke(parameters.ToArray());
                    }
                    catch (TargetInvocationException e)
                    {
                        Debug.WriteLine("Error in " + eventName + ": " + e.InnerException.Message);
                    }
                }
            });
        }

        // Runs the Tick handlers, each awaited before it runs again, until none is left.
        internal async Task RunTicks()
        {
            Host.Current.Value = Owner;
            while (ticks.Count > 0)
            {
                foreach (var tick in ticks.ToArray())
                {
                    await tick();
                }
                await Delay(1);
            }
        }
    }

    public class EventHandlerDictionary : Dictionary<string, EventHandlerEntry>
    {
        public new EventHandlerEntry this[string eventName]
        {
            get
            {
                EventHandlerEntry entry;
                if (!TryGetValue(eventName, out entry))
                {
                    Add(eventName, entry = new EventHandlerEntry());
                }
                return entry;
            }
            set { base[eventName] = value; }
        }
    }

    public class EventHandlerEntry : List<Delegate>
    {
        public static EventHandlerEntry operator +(EventHandlerEntry entry, Delegate handler)
        {
            entry.Add(handler);
            return entry;
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class EventHandlerAttribute : Attribute
    {
        public EventHandlerAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public class FromSourceAttribute : Attribute
    {
    }

    public delegate void CallbackDelegate(object data);

    public static class Debug
    {
        /// <summary>
        /// FiveM prints this line to the console; this stub instead adds it, prefixed with debug,
        /// to the running player's Seen list (the server has none), where the tests look for it.
        /// </summary>
        public static void WriteLine(string data) => Host.Show(Host.Current.Value, "debug " + data);
    }
}
