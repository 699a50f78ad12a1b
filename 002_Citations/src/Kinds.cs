namespace Citations
{
    /// <summary>Kind of an estimate row, read from its fourth cell by RowReader.</summary>
    public enum WorkKind
    {
        General,
        Demolition,
        Installation
    }

    /// <summary>The field of a report an Annotation from ValidateEntry is about.</summary>
    public enum IssueSeverity
    {
        Title,
        Reviewer,
        Inspector,
        Period,
        StartDate,
        EndDate,
        DueDate,
        Section,
        Attachment
    }
}
