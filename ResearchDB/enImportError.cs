namespace ResearchDB
{
    /// <summary>
    /// The tests expect these numbers as the console's exit codes.
    /// </summary>
    public enum enImportError
    {
        NoError = 0,
        OutputFileDirectoryNotFound = 1,
        SourceFolderDirectoryNotFound = 2,
        SourceFileDirectoryNotFound = 3,
        InvalidFileFormat = 4
    }
}
