namespace OfflineAccessDataLayer.Database.MtoEntity
{
    public enum MtoApplicationType
    {
        /// <summary>
        /// Members are numbered by position from 0, so inserting or reordering changes the value of
        /// existing members.
        /// </summary>
        AccessApp, PasswordSafe, Readme, VisualCMD, SecretManagement, EncryptionTool, NetworkTool, TemplateManagement
    }
}
