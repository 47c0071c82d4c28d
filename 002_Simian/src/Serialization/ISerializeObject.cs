/*
 * Contract for turning an object into an object array and back.
 */
namespace Simian.Serialization
{
    public interface ISerializeObject
    {
        object[] Serialize(object target);

        object Deserialize( object[] data);
    }
}
