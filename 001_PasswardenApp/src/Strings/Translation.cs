namespace Passwarden.App.Strings
{
    /// <summary>
    /// The type of the string table Translation.resx: the string lookups find the table's assembly
    /// through this name (StringExtensions.GetLocalizedString, and 003's copy of it).
    /// </summary>
    internal class Translation
    {
    }
}
