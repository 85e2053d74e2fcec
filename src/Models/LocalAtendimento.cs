/*
 * An empty class with no properties, so it carries no data.
 */
namespace QuabeRio.Models
{
    public class LocalAtendimento
    {
    }
}
