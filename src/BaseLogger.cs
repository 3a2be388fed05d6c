namespace gspro_r10;

public enum LogMessageType { Informational, Success, Warning, Error }

/// <summary>
/// Writes a console line per message, with time, type and component.
/// </summary>
public static class BaseLogger
{
    public static void LogMessage(string message, string component, LogMessageType type) =>
        Console.WriteLine($"{DateTime.Now:HH:mm:ss} {type,-13} [{component}] {message}");
}
