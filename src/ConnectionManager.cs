/*
 * Holds the optional device and simulator connections, each built from its own configuration
 * section, and passes traffic between them. Shots handed to SendShot are checked for club
 * consistency, shown on the status board, and then forwarded to each sim output that is enabled.
 * Ready-state and club-selection updates pass through the same way. Dispose shuts down every
 * connection that was created.
 */
using Microsoft.Extensions.Configuration;
using gspro_r10.OpenGolfSim;
using gspro_r10.OpenConnect;
using System.Text.Json;
using System.Text.Json.Serialization;
using RangeRat.Ui;

namespace gspro_r10;

public class ConnectionManager : IDisposable
{
    private bool _disposed;
    private BluetoothConnection _bluetoothConnection;
    private R10ConnectionServer _r10Server;
    private OpenGolfSimConnection _openGolfSimConnection;
    private OpenConnectClient _openConnectClient;
    public IConfigurationRoot Configuration { get; }
    public event EventHandler<Club> ClubChanged;

    /// <summary>
    /// Numbering starts at 1. The post-increment in SendShot labels the current shot and then
    /// advances the counter, so the Open Connect message reads _shotNumber - 1 to send the same
    /// number.
    /// </summary>
    private int _shotNumber = 1;

    // Never emit null (unknown) fields over Open Connect.
    private static readonly JsonSerializerOptions SkipNulls = new()
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };

    public ConnectionManager(IConfigurationRoot configuration)
    {
        Configuration = configuration;
        // bool.Parse throws on any value other than true or false. Missing keys default to
        // Bluetooth and OpenGolfSim on, and the R10 server and Open Connect off.
        if (bool.Parse(configuration["bluetooth:enabled"] ?? "true"))
        {
            _bluetoothConnection = new BluetoothConnection(this, configuration.GetSection("bluetooth"));
        }
        
        if (bool.Parse(configuration["r10Server:enabled"] ?? "false"))
        {
            _r10Server = new R10ConnectionServer(this, configuration.GetSection("r10Server"));
            _r10Server.Start();
        }

        if (bool.Parse(configuration["openGolfSim:enabled"] ?? "true"))
        {
            _openGolfSimConnection = new OpenGolfSimConnection(this, configuration.GetSection("openGolfSim"));
        }

        if (bool.Parse(configuration["openConnect:enabled"] ?? "false"))
        {
            _openConnectClient = new OpenConnectClient(this, configuration.GetSection("openConnect"));
            // The connect task is discarded, so the constructor returns without waiting for the
            // connection.
            _ = _openConnectClient.ConnectAsync();
        }

        // This only logs an error. Inputs still start, and shots are then shown on the status
        // board but sent nowhere.
        if (_openGolfSimConnection == null && _openConnectClient == null)
        {
            BaseLogger.LogMessage("No sim output enabled: turn on openGolfSim or openConnect in settings.json",
                "ConnectionManager", LogMessageType.Error);
        }
    }

    public void SendShot(LaunchShot shot)
    {
        LogClubCheck(shot);

        // Formats a signed angle as a magnitude with a side. For example, -2.34 gives "2.3° L",
        // 1.0 gives "1.0° R", and anything under 0.05 in magnitude gives "0.0°".
        string Lr(double d) => Math.Abs(d) < 0.05 ? "0.0°"
            : $"{Math.Abs(d):0.0}° {(d < 0 ? "L" : "R")}";

        var rows = new[]
        {
            ("Ball speed", $"{shot.BallSpeedMph:0.0} mph"),
            ("Launch", $"{shot.LaunchDeg:0.0}°"),
            ("Direction", Lr(shot.DirectionDeg)),
            ("Spin", $"{shot.TotalSpinRpm:0} rpm"),
            ("Spin axis", Lr(shot.SpinAxisDeg)),
            ("Club speed", shot.ClubSpeedMph is double cs ? $"{cs:0.0} mph" : "—")
        };
        StatusBoard.SetNumbers($"Shot {_shotNumber++} · {DateTime.Now:h:mm:ss tt}", rows);
        _openGolfSimConnection?.SendShot(new ShotData()
        {
            BallSpeed = shot.BallSpeedMph,
            SpinSpeed = shot.TotalSpinRpm,
            SpinAxis = shot.SpinAxisDeg,
            VerticalLaunchAngle = shot.LaunchDeg,
            HorizontalLaunchAngle = shot.DirectionDeg
        });
        // The status board and OpenGolfSim have already been updated at this point, so returning
        // here only skips Open Connect.
        if (_openConnectClient == null)
            return;
        // For example, 3000 rpm at a 10° axis splits into about 2954 rpm backspin and 521 rpm
        // sidespin.
        double spinAxisRad = shot.SpinAxisDeg * Math.PI / 180.0;
        BallData ball = new()
        {
            Speed = shot.BallSpeedMph,
            VLA = shot.LaunchDeg,
            HLA = shot.DirectionDeg,
            TotalSpin = shot.TotalSpinRpm,
            SpinAxis = shot.SpinAxisDeg,
            // Derive both spin components from the R10's spin axis:
            //   SpinAxis > 0 (R10 slice) -> +SideSpin
            //   SpinAxis < 0 (R10 hook)  -> -SideSpin
            BackSpin = shot.TotalSpinRpm * Math.Cos(spinAxisRad),
            SideSpin = shot.TotalSpinRpm * Math.Sin(spinAxisRad)
        };
        // Club data is only attached when the R10 reported it; missing
        // path, face or attack angle values are sent as 0.
        ClubData club = shot.HasClubData ? new()
        {
            Speed = shot.ClubSpeedMph!.Value,
            SpeedAtImpact = shot.ClubSpeedMph!.Value,
            Path = shot.PathDeg ?? 0,
            FaceToTarget = shot.FaceDeg ?? 0,
            AngleOfAttack = shot.AttackAngleDeg ?? 0
        } : null;
        // Open Connect sends the number the status board showed for this shot.
        _openConnectClient.SendAsync(JsonSerializer.Serialize(
            OpenConnectApiMessage.CreateShotData(_shotNumber - 1, ball, club), SkipNulls));
    }

    /// <summary>
    /// Logs only when both path and face are known and both the face-to-path value and the spin
    /// axis are at least 1.5° in magnitude. For example, face 2 and path -1 give +3.0°, which
    /// against a +5° axis counts as consistent.
    /// </summary>
    private static void LogClubCheck(LaunchShot shot)
    {
        if (shot.PathDeg is not double path || shot.FaceDeg is not double face)
            return;
        double faceToPath = face - path;
        if (Math.Abs(faceToPath) < 1.5 || Math.Abs(shot.SpinAxisDeg) < 1.5)
            return;
        bool consistent = Math.Sign(faceToPath) == Math.Sign(shot.SpinAxisDeg);
        BaseLogger.LogMessage(
            $"Club check: face-to-path {faceToPath:+0.0;-0.0}°, spin axis {shot.SpinAxisDeg:+0.0;-0.0}° " +
            (consistent ? "(consistent)" : "(MISMATCH: path/face signs may be reversed)"),
            "Club", consistent ? LogMessageType.Success : LogMessageType.Warning);
    }

    /// <summary>
    /// Each enabled output is told the ready state, and outputs that were never created are
    /// skipped.
    /// </summary>
    public void SendLaunchMonitorReadyUpdate(bool ready)
    {
        _openGolfSimConnection?.SendDeviceStatus(ready);
        _openConnectClient?.SetDeviceReady(ready);
    }

    /// <summary>
    /// The event handlers run synchronously on the thread that reports the club.
    /// </summary>
    public void ClubUpdate(Club club)
    {
        BaseLogger.LogMessage($"Sim selected club: {club}", "Club", LogMessageType.Informational);
        ClubChanged?.Invoke(this, club);
    }

    
    /// <summary>
    /// The _disposed flag makes repeat calls do nothing. The R10 server and Open Connect client are
    /// stopped before they are disposed.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                // Dispose of managed resources
                _bluetoothConnection?.Dispose();
                _r10Server?.Stop();
                _r10Server?.Dispose();
                _openGolfSimConnection?.Dispose();
                _openConnectClient?.DisconnectAndStop();
                _openConnectClient?.Dispose();
            }
            _disposed = true;
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
