using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Box.Backstage.Utils;
using Box.Excel.AddIn;
using Microsoft.Office.Core;
using Microsoft.Win32;
using Xunit;

// The add-in's functions share one started add-in, so these tests run one at a time.
public class CommonFunctionsTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test writes into its own folder under the
    /// temp path, named by a fresh GUID.
    /// </summary>
    private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

    // Does the host's part: a stand-in Excel of the given UI language loads the add-in.
    private static Microsoft.Office.Interop.Excel.Application Start(int language = 1033)
    {
        // OnStartup sets Globals.ThisAddIn, so each call replaces the add-in left by an earlier
        // test; 1033 is the default UI language.
        var application = new Microsoft.Office.Interop.Excel.Application("16.0", language);
        new ThisAddIn(application).OnStartup();
        return application;
    }

    private string Workbook(string name)
    {
        string path = Path.Combine(_folder, name);
        // Three bytes of text give the content that Open copies, SaveAs writes back and GetSha1
        // hashes.
        File.WriteAllText(path, "abc");
        return path;
    }

    public void Dispose()
    {
        // A test such as TemporaryFilesAreDeleted may already have removed the folder, so the
        // delete is skipped then.
        if (Directory.Exists(_folder))
            Directory.Delete(_folder, true);
    }

    private static StringWriter CaptureLog()
    {
        var log = new StringWriter();
        // Logging writes through Trace, so this writer collects what it logs from here on.
        Trace.Listeners.Add(new TextWriterTraceListener(log));
        return log;
    }

    private class Ribbon : IRibbonUI
    {
        public int Invalidated;
        /// <summary>
        /// When set, Invalidate throws, to show that InvalidateRibbon logs the failure instead of
        /// passing it on.
        /// </summary>
        public bool Throws;

        public void Invalidate()
        {
            if (Throws)
                throw new InvalidOperationException("ribbon gone");
            Invalidated++;
        }
    }

    [Fact]
    public void StartupSetsGlobalsAndMakesTheSemaphore()
    {
        var addIn = new ThisAddIn(new Microsoft.Office.Interop.Excel.Application("16.0", 1033));
        addIn.OnStartup();

        Assert.Same(addIn, Globals.ThisAddIn);
        // The semaphore starts with no count and a maximum of one, so a waiter blocks until the
        // first release.
        Assert.Equal(0, addIn.ClosingDocumentSemaphore.CurrentCount);
    }

    [Fact]
    public void GetStringAnswersInExcelsLanguage()
    {
        // 1031 gives the German text and 1033 the English one, so GetString follows the language
        // given to the application.
        Start(language: 1031);
        Assert.Equal("Dieser Dateityp wird nicht unterstützt.", CommonFunctions.GetString("UnsupportedDocumentType"));
        Start(language: 1033);
        Assert.Equal("This file type is not supported.", CommonFunctions.GetString("UnsupportedDocumentType"));
        // An unknown key yields null rather than an exception.
        Assert.Null(CommonFunctions.GetString("NoSuchKey"));
    }

    [Fact]
    public void IconsAreFoundByKey()
    {
        Assert.IsAssignableFrom<Image>(CommonFunctions.GetObject("_16_xlsx"));
        ImageList list = CommonFunctions.GetImageList();
        // The image list holds 27 images, each found by its key, such as folderCollab.
        Assert.Equal(27, list.Images.Count);
        Assert.True(list.Images.ContainsKey("folderCollab"));
    }

    [Fact]
    public void ActiveWorkbookState()
    {
        var application = Start();
        // With no active workbook, the name queries answer an empty string rather than failing.
        Assert.False(CommonFunctions.IsADocumentOpen());
        Assert.Equal("", CommonFunctions.FullDocumentName());
        Assert.Equal("", CommonFunctions.DocumentName());

        application.Workbooks.Add();
        Assert.True(CommonFunctions.IsADocumentOpen());
        Assert.Equal("Book1", CommonFunctions.DocumentName());
        // A workbook from Add has a bare name with no folder and counts as never saved, while one
        // opened from disk doesn't.
        Assert.True(CommonFunctions.DocumentHasNeverBeenSaved());

        string path = Workbook("Sales.XLSX");
        CommonFunctions.OpenFile(path);
        Assert.Equal(path, CommonFunctions.FullDocumentName());
        // The extension comes back lowercased from the uppercase XLSX in the name.
        Assert.Equal("xlsx", CommonFunctions.DocumentExtension());
        Assert.False(CommonFunctions.DocumentHasNeverBeenSaved());
        CommonFunctions.SetDocumentAsUnsaved();
        Assert.False(CommonFunctions.IsDocumentSaved());
        CommonFunctions.SetDocumentAsSaved();
        Assert.True(CommonFunctions.IsDocumentSaved());
    }

    [Fact]
    public void WorkbookFileOperations()
    {
        var application = Start();
        CommonFunctions.TurnOffAlerts();
        Assert.False(application.DisplayAlerts);
        CommonFunctions.TurnOnAlerts();
        Assert.True(application.DisplayAlerts);

        CommonFunctions.OpenFile(Workbook("a.xlsx"));
        // Merge marks the active workbook unsaved, and Save writes it and marks it saved again.
        CommonFunctions.Merge(Workbook("b.xlsx"));
        Assert.False(CommonFunctions.IsDocumentSaved());
        CommonFunctions.Save();
        Assert.True(CommonFunctions.IsDocumentSaved());

        string copy = Path.Combine(_folder, "copy.xlsb");
        CommonFunctions.SaveAs(copy);
        Assert.Equal("abc", File.ReadAllText(copy));
        Assert.Equal(copy, CommonFunctions.FullDocumentName());
        Assert.Equal(Microsoft.Office.Interop.Excel.XlFileFormat.xlExcel12, application.ActiveWorkbook.FileFormat);
        // An extension missing from AllowedExtensions, such as ods, leaves the format as
        // Type.Missing.
        CommonFunctions.SaveAs(Path.Combine(_folder, "copy.ods"));
        Assert.Same(Type.Missing, application.ActiveWorkbook.FileFormat);
    }

    [Fact]
    public void FileNamesAndTypes()
    {
        Start();
        Assert.Equal("16.0", CommonFunctions.AppVersion());
        Assert.Equal("Excel", CommonFunctions.AppName());
        // The extension is the lowercased text after the last dot, so Q1.Report.XLSX gives xlsx,
        // while a name with no dot or a trailing dot gives an empty string.
        Assert.Equal("xlsx", CommonFunctions.GetFileExtension("Q1.Report.XLSX"));
        Assert.Equal("", CommonFunctions.GetFileExtension("Budget"));
        Assert.Equal("", CommonFunctions.GetFileExtension("a."));
        Assert.True(CommonFunctions.IsSupportedDocumentType("A.XLSM"));
        Assert.False(CommonFunctions.IsSupportedDocumentType("notes.txt"));
        // A name whose extension isn't supported gets .xlsx appended, so notes.txt becomes
        // notes.txt.xlsx, while a supported one such as csv is kept.
        Assert.Equal("notes.txt.xlsx", CommonFunctions.GetFileNameWithExtension("notes.txt"));
        Assert.Equal("a.csv", CommonFunctions.GetFileNameWithExtension("a.csv"));
        // Surrounding spaces are trimmed and the slash becomes an underscore.
        Assert.Equal("a_b", CommonFunctions.RemoveInvalidCharacters(" a/b "));
    }

    [Fact]
    public void ValidExtensionsFollowTheWorkbook()
    {
        var application = Start();
        application.Workbooks.Add();
        // A new workbook has no extension, so xlsx is used; an opened csv keeps csv, which then
        // joins the four keys of AllowedExtensions in the valid set.
        Assert.Equal("xlsx", CommonFunctions.GetValidExtension());

        CommonFunctions.OpenFile(Workbook("a.csv"));
        Assert.Equal("csv", CommonFunctions.GetValidExtension());
        Assert.True(CommonFunctions.GetValidExtensions().SetEquals(new[] { "xlsx", "xlsm", "xlsb", "xls", "csv" }));
    }

    [Fact]
    public void Sha1WhileTheFileIsHeldOpenForWriting()
    {
        string path = Workbook("a.xlsx");
        // The writer shares reading only, so GetSha1 gets the digest only if it opens the file
        // with a share mode that also allows writers; the expected value is uppercase hex with no
        // separators.
        using (new FileStream(path, FileMode.Open, FileAccess.Write, FileShare.Read))
            Assert.Equal("A9993E364706816ABA3E25717850C26C9CD0D89D", CommonFunctions.GetSha1(path));
    }

    [Fact]
    public void PolicyFlagsNeedOnlyTheValue()
    {
        // Points the Mono registry at this test's folder, so the key below starts absent and goes
        // away with the folder.
        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", _folder);
        Assert.False(CommonFunctions.DoNotAddFooter());

        using (RegistryKey key = Registry.LocalMachine.CreateSubKey("Software\\Box\\Box for Office"))
        {
            Assert.False(CommonFunctions.OutlookPromptDisabled());
            // The value 0 and the empty string both turn the flags on, so only the value's
            // presence counts, not its content.
            key.SetValue("EmailFooterDisabled", 0);
            key.SetValue("OutlookPromptDisabled", "");
        }
        Assert.True(CommonFunctions.DoNotAddFooter());
        Assert.True(CommonFunctions.OutlookPromptDisabled());
    }

    [Fact]
    public void InvalidateRibbon()
    {
        var ribbon = new Ribbon();
        CommonFunctions.InvalidateRibbon(ribbon);
        Assert.Equal(1, ribbon.Invalidated);
        // A null ribbon is ignored.
        CommonFunctions.InvalidateRibbon(null);

        StringWriter log = CaptureLog();
        CommonFunctions.InvalidateRibbon(new Ribbon { Throws = true });
        Assert.Contains("ribbon gone", log.ToString());
    }

    [Fact]
    public void FireEventCallsTheHandlerWithTheSender()
    {
        object received = null;
        CommonFunctions.FireEvent(this, (sender, e) => received = sender);
        Assert.Same(this, received);
        // A null handler is skipped without an exception.
        CommonFunctions.FireEvent(this, null);
    }

    [Fact]
    public void ClosingSemaphoreIsReleasedOnce()
    {
        Start();
        // The maximum is one, so the second release finds the semaphore full and doesn't raise out
        // of the call; the count stays at one.
        CommonFunctions.ReleaseClosingDocumentSemaphore();
        CommonFunctions.ReleaseClosingDocumentSemaphore();
        Assert.Equal(1, Globals.ThisAddIn.ClosingDocumentSemaphore.CurrentCount);
    }

    [Fact]
    public void PointsBesideAControl()
    {
        var control = new Button { Location = new Point(20, 30), Size = new Size(100, 25) };
        // Both points sit 10 pixels from the control: below gives 30 + 25 + 10 = 65 for Y, and
        // right gives 20 + 100 + 10 = 130 for X.
        Assert.Equal(new Point(20, 65), CommonFunctions.PointBelow(control));
        Assert.Equal(new Point(130, 30), CommonFunctions.PointRightTo(control));
    }

    [Fact]
    public void TemporaryFilesAreDeleted()
    {
        // GetTempFileName creates the file as well as naming it.
        string temp = CommonFunctions.GetTempFileName();
        Assert.True(File.Exists(temp));
        CommonFunctions.DeleteFile(temp);
        Assert.False(File.Exists(temp));

        StringWriter log = CaptureLog();
        string file = Workbook("a.xlsx");
        // The folder, passed where a file is expected, fails with UnauthorizedAccessException,
        // which is logged, and the file after it is still deleted.
        CommonFunctions.DeleteFiles(_folder, file);
        Assert.Contains("UnauthorizedAccessException", log.ToString());
        Assert.False(File.Exists(file));

        Workbook("c.xlsx");
        // DeleteFolder removes the folder along with a file still in it.
        CommonFunctions.DeleteFolder(_folder);
        Assert.False(Directory.Exists(_folder));
    }

    [Fact]
    public void MaxOfASequence()
    {
        // The largest of 3, 9 and 2 is 9.
        Assert.Equal(9, CommonFunctions.Max(new[] { 3, 9, 2 }));
    }
}
