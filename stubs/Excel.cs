// A plain stand-in for Excel, the host that loads the add-in and can't run on this machine: only
// the members that the add-in calls, and what the host does on its own (make an application,
// add a new workbook). Workbooks are files on disk; their bytes are copied, never parsed.
using System.IO;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlFileFormat
    {
        xlExcel12 = 50,
        xlOpenXMLWorkbook = 51,
        xlOpenXMLWorkbookMacroEnabled = 52,
        xlExcel8 = 56
    }

    public enum XlSaveAsAccessMode
    {
        xlNoChange = 1
    }

    public class Application
    {
        public Application(string version, int uiLanguage)
        {
            Version = version;
            LanguageSettings = new Microsoft.Office.Core.LanguageSettings(uiLanguage);
            Workbooks = new Workbooks(this);
            DisplayAlerts = true;
        }

        public string Version { get; private set; }
        public Microsoft.Office.Core.LanguageSettings LanguageSettings { get; private set; }
        public Workbooks Workbooks { get; private set; }
        public Workbook ActiveWorkbook { get; internal set; }
        public bool DisplayAlerts { get; set; }
    }

    public class Workbooks
    {
        private readonly Application _application;
        private int _added;

        internal Workbooks(Application application)
        {
            _application = application;
        }

        // Opens an existing file; the further open options are not modelled.
        public Workbook Open(string Filename, params object[] options)
        {
            return _application.ActiveWorkbook = new Workbook(Path.GetFullPath(Filename), File.ReadAllBytes(Filename));
        }

        // A new workbook has a bare name such as "Book1" and no folder.
        public Workbook Add()
        {
            _added++;
            return _application.ActiveWorkbook = new Workbook("Book" + _added, new byte[0]);
        }
    }

    public class Workbook
    {
        private readonly byte[] _content;

        internal Workbook(string fullName, byte[] content)
        {
            FullName = fullName;
            Name = Path.GetFileName(fullName);
            _content = content;
            Saved = true;
        }

        public string FullName { get; private set; }
        public string Name { get; private set; }
        public bool Saved { get; set; }
        public object FileFormat { get; private set; }

        public void Save()
        {
            File.WriteAllBytes(FullName, _content);
            Saved = true;
        }

        // The further save options are not modelled.
        public void SaveAs(object Filename, object FileFormat, params object[] options)
        {
            FullName = Path.GetFullPath((string)Filename);
            Name = Path.GetFileName(FullName);
            this.FileFormat = FileFormat;
            Save();
        }

        public void MergeWorkbook(object Filename)
        {
            if (!File.Exists((string)Filename))
                throw new FileNotFoundException("No such workbook", (string)Filename);
            Saved = false;
        }
    }
}
