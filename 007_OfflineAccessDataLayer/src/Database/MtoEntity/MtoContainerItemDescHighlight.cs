namespace OfflineAccessDataLayer.Database.MtoEntity
{
    /// <summary>How a field's description is shown.</summary>
    public enum MtoContainerItemDescHighlight
    {
        None, Info, Warning, Error, Code, CodeCSharp, Html, Markdown
    }
}
