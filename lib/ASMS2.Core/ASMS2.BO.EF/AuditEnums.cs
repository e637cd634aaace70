/*
 * Declares two enumerations: one of audit entry kinds (file export, lookup table and property
 * changes, row deletion) and one of event sources.
 */
namespace ASMS2.BO.EF
{
    public enum AuditEntryType
    {
        ExportToFile,
        CreateLookupTable,
        UpdateLookupTable,
        DeleteLookupTable,
        SaveLookupTableItems,
        PropAdd,
        PropEdit,
        PropDelete,
        DeleteRows
    }

    public enum AuditEventSource
    {
        UserAction,
        LookupTableUI,
        UI
    }
}
