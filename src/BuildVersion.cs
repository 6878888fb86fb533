/*
 * Holds version strings; Plugin feeds the BepInPlugin attribute's version.
 */
namespace CrawlLocalization
{
    internal static class BuildVersion
    {
        internal const string Plugin = "0.14.5";
        internal const string Assembly = "0.14.5.0";
    }
}
