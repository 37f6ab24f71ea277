/*
 * Gives a ResourceManager that finds resources named after this type.
 */
using System.Resources;

namespace Box.Excel.AddIn.Localization
{
    internal class Resources
    {
        internal static readonly ResourceManager ResourceManager = new ResourceManager(typeof(Resources));
    }
}
