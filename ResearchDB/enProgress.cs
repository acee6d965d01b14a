namespace ResearchDB
{
    /// <summary>
    /// The values are implicit, so reordering them changes the ints ReportProgress receives.
    /// </summary>
    public enum enProgress
    {
        SkippedData,
        Dates,
        DSID
    }
}
