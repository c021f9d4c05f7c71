namespace OfflineAccessDataLayer.Database.MtoEntity
{
    /// <summary>
    /// Kind of a container field. The ContainerItem* members are the offline store's own kinds; the others are the
    /// names the client layer and the app use (the server's field types among them). The server's Password field is
    /// the store's ContainerItemPassword: the two names share one value, so a downloaded password stays a secret.
    /// The app's names for a server kind share its value too (String is SingleLine, Memo MultiLine, WebUrl and Uri
    /// Url, CryptPass Password, Catalog SingleChoice, Bool Toggle, Date and DateOnly SingleLineDate), so a downloaded
    /// field shows with the template of its kind; the app's OTP names are the store's secret ContainerItemOtp, and so is the server's Secret
    /// (an OTP item's value is its secret: stored encrypted, decrypted to make the one-time code), and the server's
    /// SingleChoice is the store's ContainerItemList, whose choices (ListItems) the store keeps.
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

        None, SingleLine, MultiLine, FileFoobar, Url, UrlKeePass, Email, Art, Button,
        MultiChoice, Toggle, Batch, SingleLineDate, StandardWithReplicate, SecurePassword, File, Info,
        MailAccount, CreditCard, HierarchySecret, BankAccount, Certificate, Identity, WordListEntry,
        WordListEntryGenerate, DownloadLink, PasswordGroupLink, BrowserAutoLogin, HierarchySecretGenerate, RsaKey,
        EccPublicKey,

        Unknown, Int, Decimal, Char, Blob, Note, Group, Username,
        MobileNumber, WebPass, Passphrase, Otp, FileLocationLink,
        EncryptedComment, EncryptedString, Html, OTPSecret, OtpSecretWithPassword, PasswordWithComments, Shortid,
        SupportContact, Title,

        String = SingleLine,
        Memo = MultiLine,
        WebUrl = Url,
        Uri = Url,
        CryptPass = Password,
        SingleChoice = ContainerItemList,
        Catalog = SingleChoice,
        Bool = Toggle,
        Date = SingleLineDate,
        DateOnly = SingleLineDate,
        OTP = ContainerItemOtp,
        RequestOTP = ContainerItemOtp,
        OneTimePassword = ContainerItemOtp,
        OtpRsa = ContainerItemOtp,
        Secret = ContainerItemOtp
    }
}
