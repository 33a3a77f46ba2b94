/*
 * Per-option note data; carecomments writes its saved text into notes.
 */
namespace Care_Logger.Views
{
    public class opts
    {
        public bool note = false;
        public string notes = "";
        public string m_szEval = "";
    }
}
