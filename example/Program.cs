using System;
using System.Globalization;
using Box.Backstage.Utils;
using Box.Excel.AddIn;

// Does the host's part: makes the stand-in Excel and starts the add-in. Then it opens the workbook
// named by the first argument, prints what the add-in says of it, and saves a copy to the second.
class Program
{
    static void Main(string[] args)
    {
        new ThisAddIn(new Microsoft.Office.Interop.Excel.Application("16.0", CultureInfo.CurrentUICulture.LCID)).OnStartup();

        CommonFunctions.OpenFile(args[0]);
        string name = CommonFunctions.DocumentName();
        Console.WriteLine("Name: " + name);
        Console.WriteLine("Extension: " + CommonFunctions.DocumentExtension());
        Console.WriteLine("Supported: " + (CommonFunctions.IsSupportedDocumentType(name) ? "yes" : CommonFunctions.GetString("UnsupportedDocumentType")));
        Console.WriteLine("Saved: " + CommonFunctions.IsDocumentSaved());
        Console.WriteLine("SHA-1: " + CommonFunctions.GetSha1(CommonFunctions.FullDocumentName()));

        CommonFunctions.SaveAs(args[1]);
        Console.WriteLine("Copy: " + CommonFunctions.FullDocumentName());
    }
}
