namespace RangeRat.Ui;

/// <summary>
/// Prints a title and aligned name/value lines.
/// </summary>
public static class StatusBoard
{
    public static void SetNumbers(string title, (string, string)[] rows)
    {
        int width = rows.Max(row => row.Item1.Length);
        Console.WriteLine(string.Join("\n", rows.Select(row => $"  {row.Item1.PadRight(width)}  {row.Item2}").Prepend(title)));
    }
}
