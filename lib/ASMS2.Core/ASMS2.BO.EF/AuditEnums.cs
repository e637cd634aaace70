namespace ASMS2.BO.EF
{
    public enum AuditEntryType
    {
        ExportToFile,
        CreateLookupTable,
        UpdateLookupTable,
        DeleteLookupTable,
        SaveLookupTableItems
    }

    public enum AuditEventSource
    {
        UserAction,
        LookupTableUI
    }
}
