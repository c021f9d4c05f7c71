namespace OfflineAccessDataLayer.Database.MtoEntity
{
    /// <summary>
    /// Kind of a container field. The ContainerItem* members are the offline store's own kinds; the others are the
    /// names the client layer and the app use (the server's field types among them). The server's Password field is
    /// the store's ContainerItemPassword: the two names share one value, so a downloaded password stays a secret.
    /// </summary>
    public enum MtoContainerItemType
    {
        ContainerItemText = 0,
        ContainerItemUrl,
        ContainerItemEmail,
        ContainerItemPhone,
        ContainerItemMemo,
        ContainerItemUserName,
        ContainerItemPassword,
        Password = ContainerItemPassword,
        ContainerItemPasswordMemo,
        ContainerItemOtp,
        ContainerItemList,
        ContainerItemDate,
        ContainerItemInt,
        ContainerItemDecimal,
        ContainerItemCheck,
        ContainerItemHostName,
        ContainerItemIp,
        ADUName,
        SecureConnectName,
        CustomConnection,

        None, SingleLine, MultiLine, FileFoobar, Url, UrlKeePass, Email, Art, Button, SingleChoice,
        MultiChoice, Toggle, Batch, SingleLineDate, StandardWithReplicate, SecurePassword, File, Secret, Info,
        MailAccount, CreditCard, HierarchySecret, BankAccount, Certificate, Identity, WordListEntry,
        WordListEntryGenerate, DownloadLink, PasswordGroupLink, BrowserAutoLogin, HierarchySecretGenerate, RsaKey,
        EccPublicKey,

        Unknown, String, Int, Decimal, Bool, Date, DateOnly, Char, Blob, Catalog, Memo, Note, Group, Username,
        MobileNumber, WebUrl, WebPass, CryptPass, Passphrase, OTP, Otp, OneTimePassword, RequestOTP, FileLocationLink,
        EncryptedComment, EncryptedString, Html, OTPSecret, OtpRsa, OtpSecretWithPassword, PasswordWithComments, Shortid,
        SupportContact, Title, Uri
    }
}
