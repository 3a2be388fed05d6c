namespace gspro_r10;

/// <summary>
/// One R10 shot; club values are null when not measured.
/// </summary>
public class LaunchShot
{
    public double BallSpeedMph { get; set; }
    public double LaunchDeg { get; set; }
    public double DirectionDeg { get; set; }
    public double TotalSpinRpm { get; set; }
    public double SpinAxisDeg { get; set; }
    public double? ClubSpeedMph { get; set; }
    public double? PathDeg { get; set; }
    public double? FaceDeg { get; set; }
    public double? AttackAngleDeg { get; set; }
    public bool HasClubData => ClubSpeedMph.HasValue;
}
