/*
 * Connects over TCP to an Open Connect sim, then reads its messages until the stream ends. Each
 * read is parsed as JSON, and a Player.Club string that names a Club value is passed to
 * connectionManager.ClubUpdate. Outgoing messages go out as UTF-8 on the same stream, and
 * SetDeviceReady sends a heartbeat that carries the ready flag. ConnectAsync must have connected
 * before anything is sent, because sending uses the stream of the connected client.
 */
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.Extensions.Configuration;

namespace gspro_r10.OpenConnect;

/// <summary>
/// Open Connect API v1 client; reads the club the sim selects.
/// </summary>
public class OpenConnectClient(ConnectionManager connectionManager, IConfigurationSection configuration) : IDisposable
{
    private readonly TcpClient _client = new();

    public async Task ConnectAsync()
    {
        try
        {
            // A missing or non-numeric port makes int.Parse throw, and the outer catch logs it.
            await _client.ConnectAsync(configuration["ip"], int.Parse(configuration["port"]));
            BaseLogger.LogMessage("Connected", "OpenConnect", LogMessageType.Success);
            var buffer = new byte[4096];
            // Each read holds one message.
            for (int read; (read = await _client.GetStream().ReadAsync(buffer)) > 0;)
            {
                try
                {
                    // A message without Player.Club, or with a name that is not in Club, is
                    // ignored. Invalid JSON throws, but only that read is logged and the loop
                    // keeps reading.
                    if (Enum.TryParse(JsonNode.Parse(buffer.AsSpan(0, read))?["Player"]?["Club"]?.GetValue<string>(), out Club club))
                        connectionManager.ClubUpdate(club);
                }
                catch (Exception e)
                {
                    BaseLogger.LogMessage(e.Message, "OpenConnect", LogMessageType.Error);
                }
            }
        }
        catch (Exception e)
        {
            BaseLogger.LogMessage(e.Message, "OpenConnect", LogMessageType.Error);
        }
    }

    /// <summary>
    /// Because this returns void, callers never see a failure, which is only logged.
    /// </summary>
    public async void SendAsync(string message)
    {
        try
        {
            await _client.GetStream().WriteAsync(Encoding.UTF8.GetBytes(message));
        }
        catch (Exception e)
        {
            BaseLogger.LogMessage(e.Message, "OpenConnect", LogMessageType.Error);
        }
    }

    public void SetDeviceReady(bool ready) => SendAsync(JsonSerializer.Serialize(new OpenConnectApiMessage
    {
        ShotDataOptions = new() { LaunchMonitorIsReady = ready, IsHeartBeat = true }
    }));

    public void DisconnectAndStop() => _client.Close();

    public void Dispose() => _client.Dispose();
}
