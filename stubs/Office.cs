// A plain stand-in for the Office host's shared types, which this machine can't run: only the
// members that the add-in calls.
namespace Microsoft.Office.Core
{
    public enum MsoAppLanguageID
    {
        msoLanguageIDUI
    }

    public class LanguageSettings
    {
        private readonly int _uiLanguage;

        public LanguageSettings(int uiLanguage)
        {
            _uiLanguage = uiLanguage;
        }

        // The LCID of the language that the host's user interface shows.
        public int this[MsoAppLanguageID id]
        {
            get { return _uiLanguage; }
        }
    }

    // The host hands its ribbon to the add-in.
    public interface IRibbonUI
    {
        void Invalidate();
    }
}
