/*
 * Enumerates optional related data to include: credential checks or rights.
 */
namespace AlleRo
{
    public enum IncludeData
    {
        IncludeData_Container_CredentialCheck,
        IncludeData_MtoData_Rights
    }
}
