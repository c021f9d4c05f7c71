/*
 * Declares objects that can return themselves as a JSON string.
 */
namespace AlleRo
{
    public interface IMtoSerializeable
    {
        string GetJson();
    }
}
