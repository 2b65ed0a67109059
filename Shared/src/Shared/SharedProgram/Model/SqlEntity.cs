/*
 * Minimum contract for stored entities: an int id with get and set.
 */
namespace Shared.Model
{
    public interface ISqlEntity
    {
        int id { get; set; }
    }
}
