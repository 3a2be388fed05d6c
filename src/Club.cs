namespace gspro_r10;

/// <summary>
/// The club codes the sim sends in Player.Club.
/// </summary>
public enum Club
{
    DR, W2, W3, W4, W5, W6, W7, H2, H3, H4, H5, H6, H7, I1, I2, I3, I4, I5, I6, I7, I8, I9, PW, GW, SW, LW, PT
}
