using System.Collections.Generic;

namespace Brimstone
{
    /// <summary>
    /// For an entity that contains conversational data
    /// </summary>
    public interface IConversational
    {
        /// <summary>
        /// List of selectable responses from an ancillary entity the conversation is going with
        /// </summary>
        List<ConversationOption> ConversationOptions { get; }
    }
}
