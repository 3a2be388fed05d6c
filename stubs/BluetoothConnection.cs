// Stand-in: the R10's Bluetooth link (device and protocol) is not rebuilt here.
using Microsoft.Extensions.Configuration;

namespace gspro_r10;

/// <summary>
/// Stand-in: logs that there is no Bluetooth link.
/// </summary>
public class BluetoothConnection : IDisposable
{
    public BluetoothConnection(ConnectionManager connectionManager, IConfigurationSection configuration)
    {
        BaseLogger.LogMessage("No Bluetooth link; shots come in through r10Server", "Bluetooth", LogMessageType.Warning);
    }

    public void Dispose() { }
}
