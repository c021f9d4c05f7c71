/*
 * Cloud directory profile kinds: Azure, or any other provider.
 */
namespace AlleRo
{
    public enum MtoCloudDirectoryProfileType
    {
        Others,
        Azure
    }

}
