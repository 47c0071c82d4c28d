/*
 * Holds one placed area segment: the coordinates of its tile on the source sheet, its rotation and
 * its world position, all of which can be changed after construction.
 */
namespace Brimstone
{
   using Microsoft.Xna.Framework;

   public class AreaSegmentDetail
   {
      public AreaSegmentDetail(Point sourceCoords, float rotation, Vector2 position)
      {
         SourceCoords = sourceCoords;
         Rotation = rotation;
         Position = position;
      }

      public Point SourceCoords { get; set; }
      public float Rotation { get; set; }
      public Vector2 Position { get; set; }
   }
}
