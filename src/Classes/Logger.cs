/*
 * Appends error entries to ErrorLogs.txt in the app data directory, and ReadErrorLogs returns the
 * whole file. Before each write, a file holding too many entries is deleted, so the log starts
 * over.
 */
using System.Runtime.CompilerServices;

namespace RentaRia.Classes;

public static class Logger
{
    public static string ErrorLogPath => Path.Combine(FileSystem.Current.AppDataDirectory, "ErrorLogs.txt");

    // Generische Log-Methode für Fehler mit charakteristischem Trennzeichen
    public static void LogError(string message, Exception ex,[CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0, [CallerMemberName] string memberName = "")
    {
        CheckErrorLogsValidity();

        var callingFile = Path.GetFileName(filePath); // Der Name der Datei, die die Exception ausgelöst hat

        // Each entry has one U+200E mark, which the size check counts.
        var infomessage = $"{DateTime.Now}: {message} |\u200E Exception: {ex} (at {callingFile} : linia {lineNumber} in {memberName})";

        AppendToFile(ErrorLogPath, infomessage);
    }

    private static void AppendToFile(string filePath, string message)
    {
        // Write errors are swallowed here; the size check before this write runs outside any try.
        try
        {
            using (StreamWriter streamWriter = File.AppendText(filePath))
            {
                streamWriter.WriteLine(message);
            }
        }
        catch (Exception) { }
    }

    private static void CheckErrorLogsValidity()
    {
        // Split gives one more piece than there are marks, so 50 marks give 51 pieces and the file
        // is deleted.
        if (File.Exists(Logger.ErrorLogPath) && File.ReadAllText(ErrorLogPath).Split("\u200E").Count() > 50)
        {
            File.Delete(ErrorLogPath);
        }
    }

    public static string ReadErrorLogs()
    {
        if (File.Exists(ErrorLogPath))
        {
           
            return File.ReadAllText(ErrorLogPath);
        }

        return string.Empty;
    }
}
