/*
 * Client side of an alert broadcast system running on CitizenFX. One tick after load it tells the
 * server the player spawned and then unhooks itself. A StartScript event triggers a key exchange:
 * the configured key goes to the server, the client waits for the DesyncReturn reply, and only
 * when that reply equals the key carried by StartScript does StartEAS register the NUI callback
 * and the EAS command. Permission comes either from a server reply or from config. Submitted form
 * data goes to the server, and BroadcastAlert events push alerts into the NUI page.
 */
using CitizenFX.Core;
using CitizenFX.Core.Native;
using Config.Reader;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GarvoTec.Client
{
    public class ClientMain : BaseScript
    {
        /// <summary>
        /// Stays false until StartEAS or ReturnHasPermission sets it, and the EAS command checks it
        /// on every use.
        /// </summary>
        bool hasPerms = false;
        /// <summary>
        /// Read once when the script is constructed, and every settings lookup below goes through
        /// this instance.
        /// </summary>
        iniconfig config = new iniconfig("TelleRen-EAS", "settings.ini");

        /// <summary>
        /// Serialized to JSON for SendNuiMessage, where action selects "showform" or "alert" and
        /// properties a message does not set stay null.
        /// </summary>
        public class nuiMessage
        {
            public string action { get; set; }
            public string alertagency { get; set; }
            public string alerttype { get; set; }
            public string alerttext { get; set; }
        }

        /// <summary>
        /// An empty string means no reply has arrived yet, and StartScript polls until DesyncReturn
        /// replaces it.
        /// </summary>
        string DesyncKey = "";
        public ClientMain()
        {
            //Register custom event handlers
            EventHandlers["TelleRen-EAS:StartScript"] += new Action<string>(StartScript);
            EventHandlers["TelleRen-EAS:DesyncReturn"] += new Action<string>(DesyncReturn);
            EventHandlers["TelleRen-EAS:Desync"] += new Action(Desync);
            // Tick is used as a one-shot hook here, because OnPlayerSpawned removes itself after
            // its first run.
            Tick += OnPlayerSpawned;
            EventHandlers["TelleRen-EAS:BroadcastAlert"] += new Action<string, string, string>(BroadcastAlert);
        }

        void DesyncReturn(string s)
        {
            DesyncKey = s;
        }

        bool isStarted = false;
        /// <summary>
        /// isStarted is set on both the match and the mismatch path, so only the first StartScript
        /// call ever does the exchange.
        /// </summary>
        async void StartScript(string serverKey)
        {
            if(!isStarted)
            {
                // Cleared before the request so the poll waits for this reply, not a value left
                // from an earlier one.
                DesyncKey = "";
                TriggerServerEvent("TelleRen-EAS:DesyncProtector", config.GetStringValue("settings", "DesyncKey", "111111111111"));
                // Waits until DesyncReturn supplies a non-empty string, and an empty reply keeps
                // it waiting.
                while (DesyncKey == "")
                {
                    await Delay(1);
                }
                // Only an exact, case-sensitive match goes on to StartEAS.
                if (serverKey != DesyncKey)
                {
                    isStarted = true;
                    Debug.WriteLine("Not started");
                    return;
                }

                StartEAS();
                isStarted = true;
                Debug.WriteLine("Started");
            }
        }

        async Task OnPlayerSpawned()
        {
            // Waits 1200 ms on the first tick, and the removal below makes the spawn event fire
            // once.
            await Delay(1200);
            TriggerServerEvent("TelleRen-EAS:PlayerSpawned");
            Tick -= OnPlayerSpawned;
        }

        bool desynced = false;
        void Desync()
        {
            desynced = true;
        }

        [EventHandler("TelleRen-EAS:ReturnHasPermission")]
        void ReturnHasPermission(bool isAllowed)
        {
            hasPerms = isAllowed;
            Debug.WriteLine("EAS Permissions Set: " + (hasPerms ? "true" : "false"));
        }

        void StartEAS()
        {
            // With the key missing or not parsing as a bool, the default true applies, and
            // hasPerms stays false until the server's reply reaches ReturnHasPermission.
            if (config.GetBoolValue("settings", "useAcePermissions", true))
            {
                TriggerServerEvent("TelleRen-EAS:GetHasPermission");
            }
            else
            {
                hasPerms = true;
            }
            API.RegisterNuiCallbackType("BuildEAS");

            EventHandlers["__cfx_nui:BuildEAS"] += new Action<IDictionary<string, object>, CallbackDelegate>((data, cb) =>
            {
                // Releases focus first, so the form closes even when the data is rejected.
                CloseForm();
                if (!data.TryGetValue("easdata", out var s))
                {
                    cb(new { status = "EAS Data Invalid!" });
                    return;
                }
                // Expects "agency,type,text", with commas and colons inside a field written as
                // ~comma~ and ~colon~ and unescaped per field, e.g. "Amber Alert,Child~colon~
                // missing,..." gives type "Child: missing".
                string[] dataarray = (s as string ?? "").Split(',');
                if (dataarray[1] != "" && dataarray[2] != "")
                {
                    TriggerServerEvent("TelleRen-EAS:BuildEAS", dataarray[0].Replace("~comma~", ",").Replace("~colon~", ":"), dataarray[1].Replace("~comma~", ",").Replace("~colon~", ":"), dataarray[2].Replace("~comma~", ",").Replace("~colon~", ":"));
                }
                // The NUI page gets true even when empty fields stopped the server event.
                cb(true);
            });

            // Registered unrestricted (false), so the permission check happens here through
            // hasPerms.
            API.RegisterCommand("EAS", new Action<int, List<object>, string>((source, arguments, raw) =>
            {
                if (hasPerms)
                {
                    EntryForm();
                }
                else
                {
                    TriggerEvent("chat:addMessage", new
                    {
                        color = new[] { 255, 0, 0 },
                        multiline = true,
                        args = new[] { "EAS", "You do not have permissions to issue an EAS Alert" }
                    });
                }
            }), false);
        }

        void EntryForm()
        {
            var nuiMessage = new nuiMessage()
            {
                action = "showform",
                alertagency = config.GetStringValue("settings", "agencies", "Weather Service,Amber Alert,Silver Alert,Government Alert System")
            };
            Debug.WriteLine(JsonConvert.SerializeObject(nuiMessage));
            API.SendNuiMessage(JsonConvert.SerializeObject(nuiMessage));
            // Gives the NUI page keyboard and cursor focus, which CloseForm takes back.
            API.SetNuiFocus(true, true);
        }
        void CloseForm()
        {
            API.SetNuiFocus(false, false);
        }

        /// <summary>
        /// Shows whatever alert the event carries, with no permission check on the receiving side.
        /// </summary>
        private void BroadcastAlert(string department, string type, string alert)
        {
            var nuiMessage = new nuiMessage()
            {
                action = "alert",
                alertagency = department,
                alerttype = type,
                alerttext = alert
            };
            API.SendNuiMessage(JsonConvert.SerializeObject(nuiMessage));
        }
    }
}
