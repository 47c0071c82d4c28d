/*
 * Creates areas and keeps them in a 255-slot array indexed by area ID, handing out IDs in creation
 * order from AreaCount. ReleaseAllAreas, which Dispose also runs, disposes every created area and
 * resets the count, so later areas start again at ID 0.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Brimstone.Gameplay
{
    public class AreaManager : IAreaManager, IDisposable
    {
        public byte AreaCount { get; private set; }
        public IArea[] AreaDirectAccessArray { get; private set; }

        public AreaManager()
        {
            AreaDirectAccessArray = new IArea[255];
        }

        public void Dispose()
        {
            ReleaseAllAreas();
        }

        public IArea CreateAreaFromNew(string name, byte tileSet, IRoomGenerator roomGenerator, IEntityGenerator entityGenerator)
        {
            // Post-increment: the first area gets ID 0 and leaves AreaCount at 1.
            IArea area = new Area(this.AreaCount++, name, tileSet, roomGenerator, entityGenerator);
            this.AreaDirectAccessArray[area.ID] = area;
            return area;
        }

        public void ReleaseAllAreas()
        {
            for (int i = 0; i < AreaCount; i++)
            {
                AreaDirectAccessArray[i].Dispose();
                AreaDirectAccessArray[i] = null;
            }
            AreaCount = 0;
        }
    }
}
