using System.Collections.Generic;
using Microsoft.Office.Interop.Excel;

namespace Box.Backstage.Globals
{
    public static class Constants
    {
        // The extensions that a workbook is saved under, each with the file format that it gets.
        public static readonly Dictionary<string, XlFileFormat> AllowedExtensions = new Dictionary<string, XlFileFormat>
        {
            { "xlsx", XlFileFormat.xlOpenXMLWorkbook },
            { "xlsm", XlFileFormat.xlOpenXMLWorkbookMacroEnabled },
            { "xlsb", XlFileFormat.xlExcel12 },
            { "xls", XlFileFormat.xlExcel8 }
        };

        // The lowercase extensions that each Excel version opens as workbooks.
        public static readonly HashSet<string> Excel2010Extenstions = new HashSet<string>
        {
            "xls", "xlsx", "xlsm", "xlsb", "xlt", "xltx", "xltm", "csv"
        };

        public static readonly HashSet<string> Excel2013Extenstions = new HashSet<string>(Excel2010Extenstions);
    }
}
