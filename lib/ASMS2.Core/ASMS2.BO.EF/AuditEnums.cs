namespace ASMS2.BO.EF
{
    public enum AuditEntryType
    {
        ExportToFile
    }

    public enum AuditEventSource
    {
        UserAction
    }
}
