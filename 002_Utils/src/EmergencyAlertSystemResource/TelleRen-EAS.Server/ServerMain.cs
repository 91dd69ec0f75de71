using CitizenFX.Core;
using CitizenFX.Core.Native;
using Config.Reader;

namespace GarvoTec.Server
{
    public class ServerMain : BaseScript
    {
        iniconfig config = new iniconfig("TelleRen-EAS", "settings.ini");

        [EventHandler("TelleRen-EAS:PlayerSpawned")]
        void PlayerSpawned([FromSource] Player source)
        {
            source.TriggerEvent("TelleRen-EAS:StartScript", config.GetStringValue("settings", "DesyncKey", "111111111111"));
        }

        [EventHandler("TelleRen-EAS:DesyncProtector")]
        void DesyncProtector([FromSource] Player source, string key)
        {
            if (key != config.GetStringValue("settings", "DesyncKey", "111111111111"))
            {
                source.TriggerEvent("TelleRen-EAS:Desync");
            }
            source.TriggerEvent("TelleRen-EAS:DesyncReturn", key);
        }

        [EventHandler("TelleRen-EAS:GetHasPermission")]
        void GetHasPermission([FromSource] Player source)
        {
            source.TriggerEvent("TelleRen-EAS:ReturnHasPermission", API.IsPlayerAceAllowed(source.Handle, "TelleRen-EAS"));
        }

        [EventHandler("TelleRen-EAS:BuildEAS")]
        void BuildEAS(string agency, string type, string text)
        {
            TriggerClientEvent("TelleRen-EAS:BroadcastAlert", agency, type, text);
        }
    }
}
