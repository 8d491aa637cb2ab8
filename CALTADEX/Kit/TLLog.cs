namespace CALTADEX.Kit
{
    public interface TLLog
    {
        void _trace(string s);
        void _error(string s);
    }

    /// <summary>
    /// Helper class to send log messages to delegate iff it is not null
    /// </summary>
    public static class TLLogExt
    {
        /// <summary>
        /// A null log is allowed and is ignored.
        /// </summary>
        public static void trace(this TLLog log, string m)
        {
            if (log != null) log._trace(m);
        }

        public static void error(this TLLog log, string m)
        {
            if (log != null) log._error(m);
        }
    }

    /// <summary>
    /// Both methods discard their message.
    /// </summary>
    public class TLConsoleLogger: TLLog
    {
        public void _trace(string s) { }
        
        public void _error(string s) { }
        
    }
}
