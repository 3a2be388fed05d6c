/*
 * Runs a ConnectionManager end to end over loopback. Two listeners act as the OpenGolfSim and Open
 * Connect sims, and a TCP client writes newline-separated shots as the R10 side. The test checks
 * the ready messages, that a bad line is skipped while the next shots reach both sims with
 * numbered shots, and that a club sent by the Open Connect sim raises ClubChanged.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.Extensions.Configuration;
using Xunit;

namespace gspro_r10.Tests;

/// <summary>
/// Loopback listeners stand in for the sims, and a client for the R10's side.
/// </summary>
public class ConnectionManagerTests
{
    // Each read holds one message.
    private static string Next(NetworkStream sim)
    {
        var buffer = new byte[4096];
        // The read blocks for at most five seconds, so a missing message fails the test instead of
        // hanging it.
        sim.ReadTimeout = 5000;
        return Encoding.UTF8.GetString(buffer, 0, sim.Read(buffer));
    }

    [Fact]
    public async Task ShotsReachBothSimsAndTheSimsClubComesBack()
    {
        var openGolfSimListener = new TcpListener(IPAddress.Loopback, 13111);
        var openConnectListener = new TcpListener(IPAddress.Loopback, 10921);
        openGolfSimListener.Start();
        openConnectListener.Start();
        using var connectionManager = new ConnectionManager(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            ["r10Server:enabled"] = "true", ["r10Server:port"] = "12483",
            ["openGolfSim:ip"] = "127.0.0.1", ["openGolfSim:port"] = "13111",
            ["openConnect:enabled"] = "true", ["openConnect:ip"] = "127.0.0.1", ["openConnect:port"] = "10921"
        }).Build());
        // The listeners start before the manager is built, so its connections are accepted here.
        var openGolfSim = openGolfSimListener.AcceptTcpClient().GetStream();
        var openConnect = openConnectListener.AcceptTcpClient().GetStream();
        var r10 = new StreamWriter(new TcpClient("127.0.0.1", 12483).GetStream()) { AutoFlush = true };
        Assert.Contains("ready", Next(openGolfSim));
        Assert.Contains("Ready\":true,\"IsHeartBeat", Next(openConnect));

        // The first line is not JSON, so the next line becomes shot 1.
        r10.Write("not a shot\n{\"BallSpeedMph\":150,\"TotalSpinRpm\":3000,\"SpinAxisDeg\":10}\n");
        Assert.Contains("\"shot\":{\"ballSpeed\":150,", Next(openGolfSim));
        // The expected 520.9 equals 3000 × sin 10°, which is about 520.94.
        Assert.Matches("\"ShotNumber\":1,.*\"SideSpin\":520.9[^}]*},\"ShotDataOptions", Next(openConnect));
        r10.Write("{\"ClubSpeedMph\":100}\n");
        Assert.Matches("\"ShotNumber\":2,.*\"ClubData\":{\"Speed\":100,", Next(openConnect));

        var changed = new TaskCompletionSource<Club>();
        // The handler is subscribed before the club is sent so the event cannot be missed.
        connectionManager.ClubChanged += (_, club) => changed.TrySetResult(club);
        openConnect.Write("""{"Player":{"Club":"PW"}}"""u8);
        Assert.Equal(Club.PW, await changed.Task.WaitAsync(TimeSpan.FromSeconds(5)));
    }
}
