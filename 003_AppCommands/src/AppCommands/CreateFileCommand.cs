namespace AppCommands
{
    /// <summary>
    /// Field names become the JSON property names.
    /// </summary>
    public class CreateFileCommand
    {
        public string FileName;
        /// <summary>
        /// Serialized as a base64 string.
        /// </summary>
        public byte[] FileData;
    }
}
