using System.Collections.Generic;

namespace Brimstone
{
    /// <summary>
    /// Container whose items are dropped on the floor when it is used.
    /// </summary>
    public interface IContainer
    {
        /// <summary>
        /// Loot that will be thrown on the floor when an entity using this container, causing triggering of "hasBeenUsed" 
        /// </summary>
        List<IItem> Items { get; }
    }
}
