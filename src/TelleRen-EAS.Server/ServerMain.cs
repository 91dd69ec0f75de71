/*
 * Serves the client script's requests over events. When a player reports its spawn, it sends back
 * DesyncKey from settings.ini and then checks the key that client returns. It also answers whether
 * the player holds the ACE TelleRen-EAS and relays an alert to every client. The key and
 * useAcePermissions are read through config on each event, with fallbacks when the file or value
 * is missing.
 */
using CitizenFX.Core;
using CitizenFX.Core.Native;
using Config.Reader;

namespace GarvoTec.Server
{
    public class ServerMain : BaseScript
    {
        iniconfig config = new iniconfig("TelleRen-EAS", "settings.ini");

        string DesyncKey => config.GetStringValue("settings", "DesyncKey", "111111111111");

        [EventHandler("TelleRen-EAS:PlayerSpawned")]
        void PlayerSpawned([FromSource] Player source)
        {
            source.TriggerEvent("TelleRen-EAS:StartScript", DesyncKey);
        }

        [EventHandler("TelleRen-EAS:DesyncProtector")]
        void DesyncProtector([FromSource] Player source, string key)
        {
            if (key != DesyncKey)
            {
                source.TriggerEvent("TelleRen-EAS:Desync");
            }
            // DesyncReturn goes back with the received key whether or not it matched.
            source.TriggerEvent("TelleRen-EAS:DesyncReturn", key);
        }

        [EventHandler("TelleRen-EAS:GetHasPermission")]
        void GetHasPermission([FromSource] Player source)
        {
            source.TriggerEvent("TelleRen-EAS:ReturnHasPermission", API.IsPlayerAceAllowed(source.Handle, "TelleRen-EAS"));
        }

        [EventHandler("TelleRen-EAS:BuildEAS")]
        void BuildEAS([FromSource] Player source, string agency, string type, string text)
        {
            if (config.GetBoolValue("settings", "useAcePermissions", true) && !API.IsPlayerAceAllowed(source.Handle, "TelleRen-EAS"))
            {
                return;
            }
            TriggerClientEvent("TelleRen-EAS:BroadcastAlert", agency, type, text);
        }
    }
}
