/*
 * Gives the Excel add-in its shared static helpers. They act on the active workbook through
 * ThisAddIn.Application, look up images and localized strings, work with file extensions, read
 * registry flags, delete files and build one cached icon list. Choosing an extension runs
 * GetValidExtension, then DocumentHasNeverBeenSaved, then FullDocumentName, then
 * GetFullDocumentName. A workbook that has never been saved gets "xlsx"; any other workbook gets
 * the extension of its own name. SaveAs turns a path's extension into a save format through
 * Constants.AllowedExtensions. The only mutable state is _imageListSmall, which is filled on first
 * use.
 */
using System;
using System.Drawing;
using System.Reflection;
using Box.Excel.AddIn.Localization;
using Box.GlobalLibrary;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.IO;
using System.Collections.Generic;
using Box.Backstage.Globals;
using System.Windows.Forms;
using System.Threading;
using System.Globalization;
using Microsoft.Office.Core;
using System.Linq;

namespace Box.Backstage.Utils
{
    public class CommonFunctions
    {
        /// <summary>
        /// Null until the first GetImageList call; after that, every caller gets this same
        /// instance.
        /// </summary>
        private static ImageList _imageListSmall;

        /// <summary>
        /// Looks the key up in the add-in's Properties resources. ResourceManager returns null for
        /// an unknown key; any exception is logged with the key and also gives null.
        /// </summary>
        public static object GetObject(string key)
        {
            object retV = null;
            try
            {
                retV = Box.Excel.AddIn.Properties.Resources.ResourceManager.GetObject(key);

            }
            catch (Exception e)
            {
                Logging.LogException(e, string.Format("{0}, Key {1}", Logging.GetModuleAndMethodName(1), key));
                return retV;
            }

            return retV;
        }

        /// <summary>
        /// ResourceManager.GetString uses the thread's CurrentUICulture, so the culture is set
        /// first to get text in Excel's UI language. Failures are logged and return an empty
        /// string; an unknown key returns null instead.
        /// </summary>
        public static string GetString(string key)
        {
            // This call sits outside the try block, so an exception here reaches the caller
            // instead of being logged.
            SetThreadCulture();

            string retV = string.Empty;

            try
            {
                retV = Box.Excel.AddIn.Localization.Resources.ResourceManager.GetString(key);

            }
            catch (Exception e)
            {
                Logging.LogException(e, string.Format("{0}, Key {1}", Logging.GetModuleAndMethodName(1), key));
                return retV;
            }

            return retV;
        }

        /// <summary>
        /// Both IsADocumentOpen and FullDocumentName call this and use its exception as the "no
        /// workbook" signal.
        /// </summary>
        private static string GetFullDocumentName()
        {
            return Box.Excel.AddIn.Globals.ThisAddIn.Application.ActiveWorkbook.FullName;
        }

        /// <summary>
        /// Returns the workbook's path and name, or an empty string with no log entry when the
        /// lookup fails, because having no workbook open is an expected state.
        /// </summary>
        public static string FullDocumentName()
        {
            string currentName = string.Empty;

            try
            {
                currentName = GetFullDocumentName();
            }
            catch (Exception)
            {
                //this will throw if there's no document open.
                return currentName;
            }

            Logging.LogDebug("FullDocumentName returning: {0}", currentName);

            return currentName;
        }

        /// <summary>
        /// Returns only the file name, without a folder. Unlike FullDocumentName, a failure here is
        /// logged before the empty string is returned.
        /// </summary>
        public static string DocumentName()
        {
            string documentName = string.Empty;

            try
            {
                documentName = Box.Excel.AddIn.Globals.ThisAddIn.Application.ActiveWorkbook.Name;
            }
            catch (Exception e)
            {
                Logging.LogException(e, Logging.GetModuleAndMethodName(1));
                return documentName;
            }

            return documentName;

        }

        public static void Merge(string fullPath)
        {
            Box.Excel.AddIn.Globals.ThisAddIn.Application.ActiveWorkbook.MergeWorkbook(fullPath);
        }

        /// <summary>
        /// Example: a workbook named "Budget.Q1.XLSX" gives "xlsx".
        /// </summary>
        public static string DocumentExtension()
        {
            return GetFileExtension(DocumentName());
        }

        /// <summary>
        /// A workbook that has never been saved has a FullName such as "Book1" with no folder part,
        /// so GetDirectoryName gives an empty result and this returns true.
        /// </summary>
        public static bool DocumentHasNeverBeenSaved()
        {
            string pathName = FullDocumentName();
            return string.IsNullOrEmpty(System.IO.Path.GetDirectoryName(pathName));
        }

        /// <summary>
        /// DisplayAlerts applies to the whole application, so each call needs a matching
        /// TurnOnAlerts. A failure is ignored here and leaves the setting as it was.
        /// </summary>
        public static void TurnOffAlerts()
        {
            try
            {
                //disable save alerts
                Box.Excel.AddIn.Globals.ThisAddIn.Application.DisplayAlerts = false;
            }
            catch { }
            
        }

        public static void TurnOnAlerts()
        {
            try
            {
                //Reenable save alerts
                Box.Excel.AddIn.Globals.ThisAddIn.Application.DisplayAlerts = true;
            }
            catch { }
        }

        public static void Save()
        {
            Box.Excel.AddIn.Globals.ThisAddIn.Application.ActiveWorkbook.Save();
        }

        //gets a valid extension, either from opened document, or default
        public static string GetValidExtension()
        {
            // Example: a new "Book1" gives "xlsx"; a saved "C:\data\plan.xls" gives "xls".
            string val = DocumentHasNeverBeenSaved() ? GetDefaultExtension() : DocumentExtension();

            Logging.LogDebug("extension={0}", val);
            return val;
        }

        /// <summary>
        /// Collects every key of Constants.AllowedExtensions, then adds the active workbook's
        /// extension, so that extension is offered even when it is not one of the keys.
        /// </summary>
        public static HashSet<string> GetValidExtensions()
        {
            HashSet<string> Extensions = new HashSet<string>();

            foreach (var extension in Constants.AllowedExtensions.Keys)
            {
                Extensions.Add(extension);
            }

            
            // A HashSet ignores duplicates, so the current extension appears once either way.
            if (!Extensions.Contains(GetValidExtension()))
                Extensions.Add(GetValidExtension());
            return Extensions;
        }

        /// <summary>
        /// When the target extension is one of the AllowedExtensions keys, its mapped value is
        /// passed as FileFormat. Otherwise Type.Missing leaves the format for Excel to decide.
        /// xlNoChange keeps the workbook's access mode.
        /// </summary>
        public static void SaveAs(String savePath)
        {
            var ext = GetFileExtension(savePath);
            object saveType = Type.Missing;
            if (Constants.AllowedExtensions.ContainsKey(ext))
            {
                saveType = Constants.AllowedExtensions[ext];
            }
            
            Box.Excel.AddIn.Globals.ThisAddIn.Application.ActiveWorkbook.SaveAs(savePath, saveType,
                            Missing.Value, Missing.Value, Missing.Value,
                            Missing.Value, Microsoft.Office.Interop.Excel.XlSaveAsAccessMode.xlNoChange,
                            Missing.Value, Missing.Value, Missing.Value,
                            Missing.Value, Missing.Value);
        }

        /// <summary>
        /// Example: "Report" becomes "Report.xlsx". "Report.txt" becomes "Report.txt.xlsx" if "txt"
        /// is not in the accepted set.
        /// </summary>
        public static string GetFileNameWithExtension(string name)
        {
            if (!IsSupportedDocumentType(name))
                return String.Format("{0}.{1}", name, GetDefaultExtension());
            return name;
        }

        /// <summary>
        /// Version "14.0" selects the Excel 2010 extension set; any other version string selects
        /// the 2013 set.
        /// </summary>
        public static bool IsSupportedDocumentType(string name)
        {
            String ext = GetFileExtension(name).ToLowerInvariant();

            bool is2010 = AppVersion().Equals("14.0");

            HashSet<string> AcceptedExtenstions = is2010 ? Constants.Excel2010Extenstions : Constants.Excel2013Extenstions;
            return AcceptedExtenstions.Contains(ext);
        }

        /// <summary>
        /// Splits on every dot and keeps the last piece, lowercased with the current culture.
        /// "a.b.XLSX" gives "xlsx". "Book1" gives an empty string, and so does a name ending in a
        /// dot, because its last piece is empty.
        /// </summary>
        public static string GetFileExtension(string name)
        {
            String[] tokenizedString = name.Split('.');
            if (tokenizedString.Length <= 1)
            {
                return string.Empty;
            }
            else
            {
                return tokenizedString[tokenizedString.Length - 1].ToLower();
            }
        }

        /// <summary>
        /// Only the file name is given; Missing.Value leaves every other Workbooks.Open option at
        /// Excel's default.
        /// </summary>
        public static void OpenFile(string fullName)
        {
            Box.Excel.AddIn.Globals.ThisAddIn.Application.Workbooks.Open(fullName, Missing.Value, Missing.Value, Missing.Value,
                                            Missing.Value, Missing.Value, Missing.Value, Missing.Value,
                                            Missing.Value, Missing.Value, Missing.Value, Missing.Value,
                                            Missing.Value, Missing.Value, Missing.Value);
        }

        /// <summary>
        /// True when the workbook has no changes since its last save.
        /// </summary>
        public static bool IsDocumentSaved()
        {
            return Box.Excel.AddIn.Globals.ThisAddIn.Application.ActiveWorkbook.Saved;
        }

        /// <summary>
        /// Setting Saved to false makes Excel treat the workbook as changed, so closing it prompts
        /// to save.
        /// </summary>
        public static void SetDocumentAsUnsaved()
        {
            Box.Excel.AddIn.Globals.ThisAddIn.Application.ActiveWorkbook.Saved = false;
        }

        /// <summary>
        /// Setting Saved to true makes Excel treat the workbook as unchanged, so closing it does
        /// not prompt.
        /// </summary>
        public static void SetDocumentAsSaved()
        {
            Box.Excel.AddIn.Globals.ThisAddIn.Application.ActiveWorkbook.Saved = true;
        }

        /// <summary>
        /// Does nothing when the handler has no subscribers. Handlers get null EventArgs, so they
        /// must not read the args.
        /// </summary>
        public static void FireEvent(Object obj, EventHandler eventHandler)
        {
            if (eventHandler != null)
            {
                eventHandler(obj, null);
            }
        }

        /// <summary>
        /// Returns Excel app version
        /// 
        /// 15.0 is for 2013
        /// 14.0 is for 2010
        /// 
        /// </summary>
        /// <returns></returns>
        public static string AppVersion()
        {
            return Box.Excel.AddIn.Globals.ThisAddIn.Application.Version;
        }

        /// <summary>
        /// Returns the application name
        /// </summary>
        /// <returns></returns>
        public static string AppName()
        {
            return "Excel";
        }

        /// <summary>
        /// Reports whether a workbook is open by checking whether reading the active workbook's
        /// FullName throws.
        /// </summary>
        public static bool IsADocumentOpen()
        {
            try
            {
                GetFullDocumentName();
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The extension starts empty and so passes the whitespace check; the method returns
        /// "xlsx".
        /// </summary>
        public static string GetDefaultExtension()
        {
            string extension = String.Empty;

            Logging.LogDebug("extension={0}", extension);
            if (String.IsNullOrWhiteSpace(extension))
            {
                extension = "xlsx";
            }

            Logging.LogDebug("returning extension = {0}", extension);

            return extension;
        }

        /// <summary>
        /// Looks at all the invalid chars in the given, and replaces them with _
        /// 
        /// Also does a trim
        /// </summary>
        /// <param name="text">String to strip invalid chars from</param>
        /// <returns></returns>
        public static string RemoveInvalidCharacters(string text)
        {
            // Each invalid file-name character becomes an underscore, and only then is the text
            // trimmed. Example: " Q1: plan? " becomes "Q1_ plan_".
            char[] invalidChars = Path.GetInvalidFileNameChars();
            foreach (char bad in invalidChars)
            {
                text = text.Replace(bad, '_');
            }
            return text.Trim();
        }

        /// <summary>
        /// Hashes the whole file. FileShare.ReadWrite lets it open a file that another handle, such
        /// as Excel's, still holds open for writing. The result is 40 uppercase hex characters with
        /// the dashes removed.
        /// </summary>
        public static string GetSha1(string path)
        {
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read,
                     FileShare.ReadWrite))
            using (SHA1Managed sha = new SHA1Managed())
            {
                byte[] checksum = sha.ComputeHash(stream);
                return BitConverter.ToString(checksum).Replace("-", string.Empty);
            }
        }

        /// <summary>
        /// Only HKEY_LOCAL_MACHINE is read, and only whether the value exists matters. Any data in
        /// it, including 0, turns the footer off.
        /// </summary>
        public static bool DoNotAddFooter()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\Box\\Box for Office"))
            {
                if (key != null && key.GetValue("EmailFooterDisabled") != null)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Follows the same rule as DoNotAddFooter: the flag is on whenever the value exists,
        /// whatever its data.
        /// </summary>
        public static bool OutlookPromptDisabled()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\Box\\Box for Office"))
            {
                if (key != null && key.GetValue("OutlookPromptDisabled") != null)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// A null ribbon is ignored. Invalidate makes Office call the ribbon callbacks again for
        /// every control; any exception is logged and not rethrown.
        /// </summary>
        public static void InvalidateRibbon(Microsoft.Office.Core.IRibbonUI ribbon)
        {
            if (ribbon != null)
            {
                try
                {
                    ribbon.Invalidate();
                }
                catch (Exception e)
                {
                    Logging.LogException(e, "exception during invalidating the backstage", Logging.GetModuleAndMethodName(1));
                }
            }
        }

        /// <summary>
        /// LanguageSettings gives the UI language as an LCID, which is used to build the
        /// CultureInfo. Only CurrentUICulture changes, so number and date formatting on the thread
        /// stay as they were.
        /// </summary>
        public static void SetThreadCulture()
        {
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(Box.Excel.AddIn.Globals.ThisAddIn.Application.LanguageSettings[MsoAppLanguageID.msoLanguageIDUI]);
        }

        /// <summary>
        /// Releasing a semaphore whose count is already at its maximum throws
        /// SemaphoreFullException. That exception is ignored and the count stays the same.
        /// </summary>
        public static void ReleaseClosingDocumentSemaphore()
        {
            try
            {
                Box.Excel.AddIn.Globals.ThisAddIn.ClosingDocumentSemaphore.Release();
            }
            catch (System.Threading.SemaphoreFullException) { }
        }

        /// <summary>
        /// Enumerable.Max throws InvalidOperationException when the sequence is empty.
        /// </summary>
        public static int Max(IEnumerable<int> values)
        {
            return values.Max();
        }


        /// <summary>
        /// Location is relative to the parent, so the point, 10 pixels below the control's bottom
        /// edge, is in the parent's coordinates.
        /// </summary>
        public static System.Drawing.Point PointBelow(Control control)
        {
            return new System.Drawing.Point(control.Location.X, control.Location.Y + control.Height + 10);
        }

        /// <summary>
        /// Gives the point 10 pixels to the right of the control's right edge, at the same top
        /// position, in the parent's coordinates.
        /// </summary>
        public static System.Drawing.Point PointRightTo(Control control)
        {
            return new System.Drawing.Point(control.Location.X + control.Width + 10, control.Location.Y);
        }

        /// <summary>
        /// Deletes each path on its own. A failure is logged and the loop goes on to the next path;
        /// File.Delete does not throw for a file that does not exist.
        /// </summary>
        internal static void DeleteFiles(params string[] path)
        {
            foreach (string file in path)
            {
                try
                {
                    System.IO.File.Delete(file);
                }
                catch (Exception e)
                {
                    Logging.LogException(e, Logging.GetModuleAndMethodName(1));
                }
            }
        }

        internal static void DeleteFile(string path)
        {
            try
            {
                System.IO.File.Delete(path);
            }
            catch (Exception e)
            {
                Logging.LogException(e, Logging.GetModuleAndMethodName(1));
            }
        }

        /// <summary>
        /// Deletes the folder recursively, with all its contents; failures are logged, not thrown.
        /// </summary>
        internal static void DeleteFolder(string path)
        {
            try
            {
                System.IO.Directory.Delete(path, true);
            }
            catch (Exception e)
            {
                Logging.LogException(e, Logging.GetModuleAndMethodName(1));
            }
        }

        /// <summary>
        /// Path.GetTempFileName creates an empty file on disk, so the caller must delete it later,
        /// for example with DeleteFile.
        /// </summary>
        internal static string GetTempFileName()
        {
            return System.IO.Path.GetTempFileName();
        }

        /// <summary>
        /// Keys are lowercase extensions plus two folder keys, so a caller can use the result of
        /// GetFileExtension as the image key.
        /// </summary>
        public static ImageList GetImageList()
        {
            if (_imageListSmall == null)
            {
                // Every added image is shown at 16×20 pixels.
                _imageListSmall = new ImageList() { ImageSize = new Size(16, 20) };

                _imageListSmall.Images.Add("bmp", GetObject("_16_bmp") as Image);
                _imageListSmall.Images.Add("doc", GetObject("_16_doc") as Image);
                _imageListSmall.Images.Add("docx", GetObject("_16_docx") as Image);
                _imageListSmall.Images.Add("dot", GetObject("_16_dot") as Image);
                _imageListSmall.Images.Add("dotx", GetObject("_16_dotx") as Image);
                _imageListSmall.Images.Add("gif", GetObject("_16_gif") as Image);
                _imageListSmall.Images.Add("htm", GetObject("_16_htm") as Image);
                _imageListSmall.Images.Add("html", GetObject("_16_html") as Image);
                _imageListSmall.Images.Add("jpeg", GetObject("_16_jpeg") as Image);
                _imageListSmall.Images.Add("jpg", GetObject("_16_jpg") as Image);
                _imageListSmall.Images.Add("pdf", GetObject("_16_pdf") as Image);
                _imageListSmall.Images.Add("ps", GetObject("_16_ps") as Image);
                _imageListSmall.Images.Add("ppt", GetObject("_16_ppt") as Image);
                _imageListSmall.Images.Add("pptx", GetObject("_16_pptx") as Image);
                _imageListSmall.Images.Add("rtf", GetObject("_16_rtf") as Image);
                _imageListSmall.Images.Add("tif", GetObject("_16_tif") as Image);
                _imageListSmall.Images.Add("wpd", GetObject("_16_wpd") as Image);
                _imageListSmall.Images.Add("txt", GetObject("_16_txt") as Image);
                _imageListSmall.Images.Add("xls", GetObject("_16_xls") as Image);
                _imageListSmall.Images.Add("xlsx", GetObject("_16_xlsx") as Image);
                _imageListSmall.Images.Add("xlt", GetObject("_16_xlt") as Image);
                _imageListSmall.Images.Add("xltx", GetObject("_16_xltx") as Image);
                _imageListSmall.Images.Add("xml", GetObject("_16_xml") as Image);
                _imageListSmall.Images.Add("xhtml", GetObject("_16_xhtml") as Image);
                // Markdown files reuse the docx icon.
                _imageListSmall.Images.Add("md", GetObject("_16_docx") as Image);
                _imageListSmall.Images.Add("folderPrivate", GetObject("_16_folder_private") as Image);
                _imageListSmall.Images.Add("folderCollab", GetObject("_16_folder_collab") as Image);
            }

            return _imageListSmall;
        }
    }
}
