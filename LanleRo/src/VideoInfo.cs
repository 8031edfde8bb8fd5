namespace LanleRo
{
    /// <summary>
    /// One listed video: its source, its encoded file and thumbnail, the fields posted with it and
    /// its place in the encode and upload queue.
    /// </summary>
    public class VideoInfo
    {
        public string FilePath = string.Empty;
        public string encFilePath = string.Empty;
        public string ThumbnailPath = string.Empty;
        public string sDuration = string.Empty;
        public string title = string.Empty;
        public string Description = string.Empty;
        public string Category = string.Empty;
        public int type;
        public bool convertedSTATE;
        public bool isConverting;
        public bool uploadedSTATE;
        public bool isUploading;
    }
}
