namespace ResearchDB.Models
{
    /// <summary>
    /// This holds a file's details as strings. Execute reads FileName and FullPath.
    /// </summary>
    public class FileItem
    {
        public FileItem(string fileName, string createdDate, string status, string fullPath)
        {
            FileName = fileName;
            CreatedDate = createdDate;
            Status = status;
            FullPath = fullPath;
        }

        public string FileName { get; set; }
        public string CreatedDate { get; set; }
        public string Status { get; set; }
        public string FullPath { get; set; }
    }
}
