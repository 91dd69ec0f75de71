fx_version 'cerulean'
game 'gta5'

client_script 'TelleRen-EAS.Client.net.dll'
server_script 'TelleRen-EAS.Server.net.dll'

ui_page 'html/index.html'

files {
    'settings.ini',
    'html/index.html',
    'Newtonsoft.Json.dll'
}
