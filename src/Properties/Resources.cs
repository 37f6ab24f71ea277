/*
 * Gives a second ResourceManager, found by this Properties type's name.
 */
using System.Resources;

namespace Box.Excel.AddIn.Properties
{
    internal class Resources
    {
        internal static readonly ResourceManager ResourceManager = new ResourceManager(typeof(Resources));
    }
}
