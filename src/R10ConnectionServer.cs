/*
 * Listens on the configured port and serves one client at a time. Each accepted connection marks
 * the launch monitor ready. Every line it sends is deserialized as a LaunchShot and passed to
 * SendShot. When the client closes or the link breaks, the monitor is marked not ready before the
 * next accept.
 */
using System.Net.Sockets;
using System.Text.Json;
using Microsoft.Extensions.Configuration;

namespace gspro_r10;

/// <summary>
/// Serves the R10's side, one client at a time, one JSON shot per line.
/// </summary>
public class R10ConnectionServer(ConnectionManager connectionManager, IConfigurationSection configuration) : IDisposable
{
    private readonly TcpListener _listener = TcpListener.Create(int.Parse(configuration["port"]));

    public void Start()
    {
        _listener.Start();
        BaseLogger.LogMessage($"Listening on {_listener.LocalEndpoint}", "R10Server", LogMessageType.Informational);
        // The accept loop runs in the background and is not awaited, so Start returns at once.
        _ = ServeAsync();
    }

    private async Task ServeAsync()
    {
        while (true)
        {
            using var reader = new StreamReader((await _listener.AcceptTcpClientAsync()).GetStream());
            connectionManager.SendLaunchMonitorReadyUpdate(true);
            // A link that breaks counts as the client leaving.
            try
            {
                // ReadLineAsync returns null at end of stream, which ends this client's loop.
                while (await reader.ReadLineAsync() is string line)
                {
                    try
                    {
                        // A line that isn't valid JSON is logged and skipped, and the client stays
                        // connected.
                        connectionManager.SendShot(JsonSerializer.Deserialize<LaunchShot>(line));
                    }
                    catch (Exception e)
                    {
                        BaseLogger.LogMessage(e.Message, "R10Server", LogMessageType.Error);
                    }
                }
            }
            catch (IOException)
            {
            }
            connectionManager.SendLaunchMonitorReadyUpdate(false);
        }
    }

    public void Stop() => _listener.Stop();

    public void Dispose() => _listener.Dispose();
}
