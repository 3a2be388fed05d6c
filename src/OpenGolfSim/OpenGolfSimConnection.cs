using System.Net.Sockets;
using System.Text.Json;
using Microsoft.Extensions.Configuration;

namespace gspro_r10.OpenGolfSim;

/// <summary>
/// OpenGolfSim developer API client, one JSON object per message.
/// </summary>
public class OpenGolfSimConnection : IDisposable
{
    private readonly IConfigurationSection _configuration;
    private TcpClient _client = new();

    public OpenGolfSimConnection(ConnectionManager connectionManager, IConfigurationSection configuration)
    {
        _configuration = configuration;
        Connect();
    }

    // Unit is imperial because ball speed is in mph.
    public void SendShot(ShotData shot) => Send(new { type = "shot", unit = "imperial", shot });

    public void SendDeviceStatus(bool ready) => Send(new { type = "device", status = ready ? "ready" : "busy" });

    private bool Connect()
    {
        try
        {
            _client.Dispose();
            _client = new TcpClient(_configuration["ip"], int.Parse(_configuration["port"]));
            BaseLogger.LogMessage("Connected", "OpenGolfSim", LogMessageType.Success);
        }
        catch (SocketException e)
        {
            BaseLogger.LogMessage(e.Message, "OpenGolfSim", LogMessageType.Error);
        }
        return _client.Connected;
    }

    private void Send(object message)
    {
        // The sim may start later, so a link that is down is connected again.
        if (!_client.Connected && !Connect())
            return;
        try
        {
            _client.GetStream().Write(JsonSerializer.SerializeToUtf8Bytes(message, JsonSerializerOptions.Web));
        }
        catch (IOException e)
        {
            BaseLogger.LogMessage(e.Message, "OpenGolfSim", LogMessageType.Error);
        }
    }

    public void Dispose() => _client.Dispose();
}

/// <summary>
/// The ball's numbers in an OpenGolfSim shot.
/// </summary>
public class ShotData
{
    public double BallSpeed { get; set; }
    public double SpinSpeed { get; set; }
    public double SpinAxis { get; set; }
    public double VerticalLaunchAngle { get; set; }
    public double HorizontalLaunchAngle { get; set; }
}
