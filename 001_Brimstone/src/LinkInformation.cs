/*
 * Pairs a linked room with the point in that room where it is entered; the one-argument
 * constructor leaves the access point at Vector2.Zero.
 */
namespace Brimstone
{
   using Microsoft.Xna.Framework;

   public struct LinkInformation
   {
      public IAreaRoom LinkedRoom;
      public Vector2 LinkedRoomAccessPoint;

      public LinkInformation(IAreaRoom linkedRoom, Vector2 accessPoint) : this(linkedRoom)
      {
         LinkedRoomAccessPoint = accessPoint;
      }

      public LinkInformation(IAreaRoom linkedRoom)
      {
         // Assigning a default instance first gives every field a value, as a struct constructor
         // must; the two-argument constructor chains here and then sets the access point.
         this = new LinkInformation();
         LinkedRoom = linkedRoom;
      }
   }
}
