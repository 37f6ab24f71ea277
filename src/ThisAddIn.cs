using System.Threading;

namespace Box.Excel.AddIn
{
    public class ThisAddIn
    {
        // The host creates the add-in with its application, then raises its startup.
        public ThisAddIn(Microsoft.Office.Interop.Excel.Application application)
        {
            Application = application;
        }

        public Microsoft.Office.Interop.Excel.Application Application { get; private set; }

        // Released once when a closing document has been handed off.
        public SemaphoreSlim ClosingDocumentSemaphore { get; private set; }

        public void OnStartup()
        {
            ClosingDocumentSemaphore = new SemaphoreSlim(0, 1);
            Globals.ThisAddIn = this;
        }
    }

    // The add-in's shared objects, set once it has started.
    internal static class Globals
    {
        public static ThisAddIn ThisAddIn { get; internal set; }
    }
}
