/*
 * Checks that the client's and the server's copies of Config.Reader.iniconfig read one staged
 * settings.ini alike, the server's copy being reached through the extern alias server. It also
 * checks that a missing file yields the fallback.
 */
extern alias server;
using CitizenFX.Core;
using Xunit;

// The host in stubs/ is one process-wide FiveM: its tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class IniconfigTests
{
    // Makes a resource folder TelleRen-EAS with this settings.ini and points the host at it.
    internal static void Stage(string ini)
    {
        var resources = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Combine(resources, "TelleRen-EAS"));
        File.WriteAllText(Path.Combine(resources, "TelleRen-EAS", "settings.ini"), ini);
        Host.Reset(resources);
    }

    [Fact]
    public void BothCopiesReadSectionsCommentsAnyCaseRepeatsAndFallBack()
    {
        Stage("[Settings]\n; Agencies=in a comment\n  Agencies = A,B  \nagencies=C\nCount=7\nFlag=false\n[other]\nCount=8\n");
        var client = new Config.Reader.iniconfig("TelleRen-EAS", "settings.ini");
        var serverSide = new server::Config.Reader.iniconfig("TelleRen-EAS", "settings.ini");
        Check(client.GetStringValue, client.GetIntValue, client.GetBoolValue);
        Check(serverSide.GetStringValue, serverSide.GetIntValue, serverSide.GetBoolValue);
        Assert.Equal("none", new Config.Reader.iniconfig("TelleRen-EAS", "missing.ini").GetStringValue("settings", "agencies", "none"));
        Assert.Equal("none", new server::Config.Reader.iniconfig("TelleRen-EAS", "missing.ini").GetStringValue("settings", "agencies", "none"));
    }

    static void Check(Func<string, string, string, string> text, Func<string, string, int, int> number, Func<string, string, bool, bool> flag)
    {
        // Section and key match whatever their case, and the spaces around A,B are trimmed.
        Assert.Equal("A,B", text("SETTINGS", "agencies", "none"));
        // The repeated agencies line, C, is read under the name Agencies-2.
        Assert.Equal("C", text("settings", "Agencies-2", "none"));
        Assert.Equal(7, number("settings", "count", 0));
        // Count is looked up in the named section only: Other gives 8 where settings gives 7.
        Assert.Equal(8, number("Other", "COUNT", 0));
        Assert.Equal("none", text("settings", "missing", "none"));
        // A,B is not a number, so the int fallback 0 comes back.
        Assert.Equal(0, number("settings", "agencies", 0));
        Assert.False(flag("settings", "flag", true));
        // A line starting with a semicolon is a comment, not a key.
        Assert.Equal("none", text("settings", "; agencies", "none"));
    }
}
