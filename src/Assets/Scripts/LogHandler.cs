/*
 * Copies each Unity log message into a text file that begins with a device-info header. Open
 * creates the file and registers DoLog as the log callback and Close as a quit listener; Close
 * undoes both. The static members keep at most one instance and can post its contents to a URL.
 */
using UnityEngine;
using System.IO;

public class LogHandler {

    private GameVersionObject gameVersion;
    private string currentFile;
    StreamWriter writer;

    public LogHandler(string file, GameVersionObject gameVersion) {
        this.gameVersion = gameVersion;
        Open(file);
    }

    /// <summary>
    /// Closes any open writer first, so the callback and quit listener are not registered twice.
    /// File.CreateText overwrites an existing file.
    /// </summary>
    public void Open(string file) {

        if(writer != null)
            Close();

        if(!Directory.Exists(Path.GetDirectoryName(file))) {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
        }

        writer = File.CreateText(file);

        writer.WriteLine("ITTLE DEW DEBUG LOG " + System.DateTime.Now);
        if(gameVersion != null)
            writer.WriteLine(gameVersion.DetailVersion);
        writer.WriteLine(Application.platform + "; " + Platform.Current);
        writer.WriteLine(SystemInfo.deviceName + ": " + SystemInfo.deviceType + " (" + SystemInfo.deviceModel + "), " + Application.systemLanguage);
        writer.WriteLine("Gfx: " + SystemInfo.graphicsDeviceName + " (" + SystemInfo.graphicsDeviceVendor + ")");
        writer.WriteLine("Memory: " + SystemInfo.systemMemorySize + ", " + SystemInfo.graphicsMemorySize + "; texSize: " + SystemInfo.maxTextureSize);
        writer.WriteLine("-----------------------------------\n");

        Application.RegisterLogCallback(DoLog);

        QuitListener.AddListener(Close);
        
        currentFile = file;
    }

    /// <summary>
    /// Acts only while a writer is open, so a second call does nothing.
    /// </summary>
    public void Close() {
        if(writer != null) {
            QuitListener.RemoveListener(Close);
            Application.RegisterLogCallback(null);
            writer.Close();
            writer.Dispose();
            writer = null;
            currentFile = null;
        }
    }

    /// <summary>
    /// Each entry is a timestamp, then "[type]: message", then the stack only for errors and
    /// exceptions, then a blank line.
    /// </summary>
    private void DoLog(string msg, string stack, LogType type) {
        writer.WriteLine(System.DateTime.Now);
        writer.WriteLine("[" + type + "]: " + msg);

        if(type == LogType.Error || type == LogType.Exception)
            writer.WriteLine(stack);

        writer.Write('\n');
    }

    /// <summary>
    /// Closes the writer so all output is on disk, reads the file, then reopens the same path.
    /// Because Open recreates the file, the log restarts with a fresh header after each read.
    /// Returns null when no file is open.
    /// </summary>
    public string GetCurrentLog() {
        if(!string.IsNullOrEmpty(currentFile)) {

            string file = currentFile;
            Close();

            string text = File.ReadAllText(file);
            
            Open(file);

            return text;
        }

        return null;
    }

    static LogHandler currentInstance;
    /// <summary>
    /// A second call is ignored, even when it names a different file.
    /// </summary>
    public static void EnableLog(string file, GameVersionObject gameVersion) {
        if(currentInstance == null)
            currentInstance = new LogHandler(file, gameVersion);
    }

    public static void CloseLog() {
        if(currentInstance != null) {
            currentInstance.Close();
            currentInstance = null;
        }
    }

    /// <summary>
    /// Posts the whole log, URL-escaped, as the form field "data". A reply of exactly "OK" counts
    /// as success, and any other reply is logged as a code.
    /// </summary>
    public static void SendCurrentLog(string url) {
        if(currentInstance != null) {
            HttpRequest.HttpRequestData request = new HttpRequest.HttpRequestData();

            request.contentType = "application/x-www-form-urlencoded; charset=UTF-8";

            string body = "data=" + WWW.EscapeURL(currentInstance.GetCurrentLog());
            request.method = "POST";

            request.payload = System.Text.Encoding.UTF8.GetBytes(body);

            string response;
            if(!HttpRequest.SendHttpRequest(url, request, out response)) {
                Debug.LogWarning("Error sending log: " + response);
            }
            else {
                if(response == "OK") {
                    Debug.Log("Log sent successfully.");
                } else {
                    Debug.Log("Log sent with code: " + response);
                }
            }
        } else {
            Debug.Log("Log cannot be sent: No logger instance.");
        }
    }
}
