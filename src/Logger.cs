/// <summary>
/// Broadcasts log messages to handlers subscribed through AddHandler, held in one static event
/// shared by the whole program. Each call builds a new LogEntry carrying a level and text. Write
/// always uses level 65536, while WriteWithLevel takes the level from the caller. With no handler
/// attached, the entry is built and then dropped.
/// </summary>
internal static class Logger
{
    public delegate void LogHandler(LogEntry Entry);

    private static event LogHandler LogMessageEvent;

    public static void AddHandler(LogHandler Handler)
    {
        LogMessageEvent += Handler;
    }

    public static void RemoveHandler(LogHandler Handler)
    {
        LogMessageEvent -= Handler;
    }

    internal static void Write(string Text)
    {
        WriteWithLevel(65536, Text);
    }

    internal static void WriteWithLevel(int EventID,string Text)
    {
         LogEntry Args = new LogEntry();
            Args.SetLevel(EventID);
            Args.SetMessage(Text);

        if (LogMessageEvent != null)
            LogMessageEvent(Args);
    }

    #region Nested Types

    public class LogEntry
    {
        private int _Level;

        public int GetLevel()
        {
            return _Level;
        }

        public void SetLevel(int value)
        {
            _Level = value;
        }

        private string _Message;

        public string GetMessage()
        {
            return _Message;
        }

        public void SetMessage(string value)
        {
            _Message = value;
        }
    }

    #endregion

}
