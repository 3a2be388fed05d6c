namespace gspro_r10.OpenConnect;

/// <summary>
/// The ball's numbers in an Open Connect shot.
/// </summary>
public class BallData
{
    public double Speed { get; set; }
    public double SpinAxis { get; set; }
    public double TotalSpin { get; set; }
    public double BackSpin { get; set; }
    public double SideSpin { get; set; }
    public double HLA { get; set; }
    public double VLA { get; set; }
}

/// <summary>
/// The club's numbers in an Open Connect shot.
/// </summary>
public class ClubData
{
    public double Speed { get; set; }
    public double AngleOfAttack { get; set; }
    public double FaceToTarget { get; set; }
    public double Path { get; set; }
    public double SpeedAtImpact { get; set; }
}

/// <summary>
/// What an Open Connect message holds; whether the monitor is ready.
/// </summary>
public class ShotDataOptions
{
    public bool ContainsBallData { get; set; }
    public bool ContainsClubData { get; set; }
    public bool LaunchMonitorIsReady { get; set; }
    public bool IsHeartBeat { get; set; }
}

/// <summary>
/// One Open Connect API v1 message.
/// </summary>
public class OpenConnectApiMessage
{
    public string DeviceID { get; set; } = "R10";
    public string Units { get; set; } = "Yards";
    public int ShotNumber { get; set; }
    public string APIversion { get; set; } = "1";
    public BallData BallData { get; set; }
    public ClubData ClubData { get; set; }
    public ShotDataOptions ShotDataOptions { get; set; }

    public static OpenConnectApiMessage CreateShotData(int shotNumber, BallData ball, ClubData club) => new()
    {
        ShotNumber = shotNumber,
        BallData = ball,
        ClubData = club,
        ShotDataOptions = new() { ContainsBallData = true, ContainsClubData = club != null, LaunchMonitorIsReady = true }
    };
}
