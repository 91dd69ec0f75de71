// Stand-in for FiveM's natives (CitizenFX.Core.Native): the ones that TelleRen-EAS calls, played by Host.cs.
using System;
using System.IO;

namespace CitizenFX.Core.Native
{
    public static class API
    {
        public static string LoadResourceFile(string resourceName, string fileName)
        {
            var path = Path.Combine(Host.Resources, resourceName, fileName);
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        /// <summary>
        /// This stub ignores restricted; in FiveM a restricted command runs only for players
        /// allowed its command ACE.
        /// </summary>
        public static void RegisterCommand(string commandName, Delegate handler, bool restricted) => Host.Current.Value.Commands[commandName] = handler;

        public static void RegisterNuiCallbackType(string callbackType) => Host.Current.Value.NuiCallbacks.Add(callbackType);

        public static void SendNuiMessage(string jsonString) => Host.Show(Host.Current.Value, "nui " + jsonString);

        public static void SetNuiFocus(bool hasFocus, bool hasCursor) => Host.Show(Host.Current.Value, "focus " + hasFocus + " " + hasCursor);

        public static bool IsPlayerAceAllowed(string playerSrc, string aceObject) => Host.Aces.Contains((playerSrc, aceObject));
    }

    public enum Hash : ulong
    {
        LOAD_RESOURCE_FILE
    }

    public static class Function
    {
        // LOAD_RESOURCE_FILE is the one native that TelleRen-EAS calls through Function.Call.
        public static T Call<T>(Hash hash, params object[] arguments) => (T)(object)API.LoadResourceFile((string)arguments[0], (string)arguments[1]);
    }
}
