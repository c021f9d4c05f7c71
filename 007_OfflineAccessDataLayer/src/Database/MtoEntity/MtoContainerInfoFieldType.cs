namespace OfflineAccessDataLayer.Database.MtoEntity
{
    /// <summary>
    /// Kind of a line in a container's info view. The InfoFieldType* members are the lines the offline store builds
    /// (Url, Email and Date are the app's names for three of them); the others come from the server's info config.
    /// </summary>
    public enum MtoContainerInfoFieldType
    {
        InfoFieldTypeUrl = 0,
        InfoFieldTypeEmail,
        InfoFieldTypePhone,
        InfoFieldTypeDate,
        InfoFieldTypeText,
        InfoFieldTypeRdp,
        InfoFieldTypeFtp,
        InfoFieldTypeSsh,
        InfoFieldTypeSso,

        Empty, Field, FieldDate, FieldUsername, Group, GroupTableCell, GroupTableRow, GroupTableHeader, GroupTableHead,
        Normal, Bold, Italic, BoldItalic, Underline, Strikethrough, Highlight, HighlightEnd, RecoveryCode,

        Url = InfoFieldTypeUrl,
        Email = InfoFieldTypeEmail,
        Date = InfoFieldTypeDate
    }
}
