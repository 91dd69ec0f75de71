// Plays FiveM's part through the stand-in in stubs/: starts ServerMain and players 1 and 2, each with a ClientMain,
// then reads typed lines. Its arguments are the players that hold the ACE TelleRen-EAS.
using CitizenFX.Core;
using GarvoTec.Client;
using GarvoTec.Server;

Host.Resources = AppContext.BaseDirectory;
Host.Shown += (player, line) => Console.WriteLine((player == null ? "server" : "player " + player.Handle) + ": " + line);
foreach (var handle in args)
{
    Host.Grant(handle, "TelleRen-EAS");
}
Host.Start(new ServerMain());
var players = new[] { Host.AddPlayer("1"), Host.AddPlayer("2") };
// Each task ends once that client's spawn tick has removed itself, so both players have asked for
// the start before any input is read.
await Task.WhenAll(players.Select(p => p.Start(new ClientMain())));
Console.WriteLine("Type <player> /EAS, <player> BuildEAS <easdata>, or <player> BuildEAS");
string line;
while ((line = Console.ReadLine()) != null)
{
    // At most three parts, so easdata after the second space keeps its own spaces and commas.
    var words = line.Split(' ', 3);
    var player = players.FirstOrDefault(p => p.Handle == words[0]);
    if (player == null || words.Length < 2)
    {
        continue;
    }
    if (words[1] == "BuildEAS")
    {
        player.Post("BuildEAS", words.Length > 2 ? new Dictionary<string, object> { ["easdata"] = words[2] } : new Dictionary<string, object>());
    }
    else
    {
        // Hands over everything after the handle and one space, such as "/EAS".
        player.Type(line.Substring(words[0].Length + 1));
    }
}
