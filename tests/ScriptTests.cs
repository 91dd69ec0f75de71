/*
 * Runs the server script and clients for numbered players on the stub host and checks what each
 * player's screen shows. It covers the key handshake at start, the /EAS command with and without
 * the ACE, and posts to the BuildEAS NUI callback.
 */
extern alias server;
using CitizenFX.Core;
using GarvoTec.Client;
using server::GarvoTec.Server;
using Xunit;

public class ScriptTests
{
    /// <summary>
    /// The alert as every page receives it, with ~colon~ and ~comma~ turned back into : and ,.
    /// </summary>
    const string Alert = "nui {\"action\":\"alert\",\"alertagency\":\"Weather Service\",\"alerttype\":\"Tornado: warning\",\"alerttext\":\"Take cover, now\"}";

    // Starts the server script and players 1..count with their client scripts, as FiveM does, and waits until they have joined.
    static async Task<Player[]> Join(int count, params string[] granted)
    {
        foreach (var handle in granted)
        {
            Host.Grant(handle, "TelleRen-EAS");
        }
        Host.Start(new ServerMain());
        var players = Enumerable.Range(1, count).Select(i => Host.AddPlayer(i.ToString())).ToArray();
        await Task.WhenAll(players.Select(p => p.Start(new ClientMain())));
        return players;
    }

    class DesyncProbe : BaseScript
    {
        public bool Desynced;

        [EventHandler("TelleRen-EAS:Desync")]
        void Desync() => Desynced = true;
    }

    [Fact]
    public async Task ClientStartsOnlyWhenItsKeyIsTheServers()
    {
        IniconfigTests.Stage("[settings]\nDesyncKey=stale\n");
        var stale = new ClientMain();
        // The stale client is built while settings.ini holds stale, and the file is rewritten
        // before the server starts, so the test can expect player 2's key to be refused.
        File.WriteAllText(Path.Combine(Host.Resources, "TelleRen-EAS", "settings.ini"), "[settings]\nDesyncKey=current\n");
        Host.Start(new ServerMain());
        var current = Host.AddPlayer("1");
        var desynced = Host.AddPlayer("2");
        var probe = new DesyncProbe();
        // The probe has no Tick handler, so its start returns at once; it only records the Desync
        // event sent to player 2.
        desynced.Start(probe);
        await Task.WhenAll(current.Start(new ClientMain()), desynced.Start(stale));
        Assert.Contains("debug Started", current.Seen);
        Assert.Equal("debug Not started", desynced.Seen.Last());
        Assert.True(probe.Desynced);
    }

    [Fact]
    public async Task EasOpensTheFormForAnAcePlayerAndRefusesOthers()
    {
        // Uses the settings.ini copied beside the tests, whose agencies give the list expected
        // below.
        Host.Reset(AppContext.BaseDirectory);
        var players = await Join(2, "1");
        players[0].Type("/EAS");
        players[1].Type("/EAS");
        Assert.Equal(new[] { "nui {\"action\":\"showform\",\"alertagency\":\"Weather Service,Amber Alert,Silver Alert,Government Alert System\",\"alerttype\":null,\"alerttext\":null}", "focus True True" }, players[0].Seen.TakeLast(2));
        Assert.Equal("chat {\"color\":[255,0,0],\"multiline\":true,\"args\":[\"EAS\",\"You do not have permissions to issue an EAS Alert\"]}", players[1].Seen.Last());
        // Player 2 posts the form directly, bypassing /EAS, and still no page shows an alert.
        players[1].Post("BuildEAS", new Dictionary<string, object> { ["easdata"] = "Weather Service,Tornado,Take cover" });
        Assert.DoesNotContain(players.SelectMany(p => p.Seen), line => line.Contains("\"alert\""));
    }

    [Fact]
    public async Task WithoutAcePermissionsEveryoneMayOpenTheForm()
    {
        // Player 1 holds no ACE here, so opening the form rests only on useAcePermissions=false.
        IniconfigTests.Stage("[settings]\nuseAcePermissions=false\nagencies=Fire\n");
        var players = await Join(1);
        players[0].Type("/EAS");
        Assert.Contains("nui {\"action\":\"showform\",\"alertagency\":\"Fire\",\"alerttype\":null,\"alerttext\":null}", players[0].Seen);
    }

    [Fact]
    public async Task FormPostReachesEveryPlayersPageUnescaped()
    {
        Host.Reset(AppContext.BaseDirectory);
        var players = await Join(2, "1");
        players[0].Post("BuildEAS", new Dictionary<string, object> { ["easdata"] = "Weather Service,Tornado~colon~ warning,Take cover~comma~ now" });
        // The posting player's focus is released before the alert arrives, and the callback
        // answers true after it.
        Assert.Equal(new[] { "focus False False", Alert, "callback true" }, players[0].Seen.TakeLast(3));
        Assert.Equal(Alert, players[1].Seen.Last());
    }

    [Fact]
    public async Task PostWithoutEasdataOrWithAnEmptyTypeOrTextSendsNothing()
    {
        Host.Reset(AppContext.BaseDirectory);
        var players = await Join(2, "1");
        players[0].Post("BuildEAS", new Dictionary<string, object>());
        Assert.Equal("callback {\"status\":\"EAS Data Invalid!\"}", players[0].Seen.Last());
        // An empty type or text still gets callback true and releases the focus, yet no alert is
        // broadcast.
        players[0].Post("BuildEAS", new Dictionary<string, object> { ["easdata"] = "Weather Service,,Take cover" });
        players[0].Post("BuildEAS", new Dictionary<string, object> { ["easdata"] = "Weather Service,Tornado," });
        Assert.Equal(new[] { "focus False False", "callback true" }, players[0].Seen.TakeLast(2));
        Assert.DoesNotContain(players.SelectMany(p => p.Seen), line => line.Contains("\"alert\""));
    }
}
