using System;
using Microsoft.Xna.Framework;

namespace Brimstone
{
    /// <summary>
    /// One dialogue choice. The display condition decides whether it is shown to a player, and the
    /// result runs when it is chosen. Both delegates are stored as given.
    /// </summary>
    public class ConversationOption
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConversationOption"/> class.
        /// </summary>
        /// <param name="displayCondition">The display condition.</param>
        /// <param name="result">The result.</param>
        /// <param name="content">The content.</param>
        public ConversationOption(Func<IPlayerEntity, bool> displayCondition, Action<IPlayerEntity> result, bool autoDisplay, string title, string content)
        {
            this.DisplayCondition = displayCondition;
            this.Result = result;
            this.AutoDisplay = autoDisplay;
            this.Title = title;
            this.Content = content;
        }

        /// <summary>
        /// Gets or sets the display condition.
        /// </summary>
        /// <value>
        /// The display condition.
        /// </value>
        public Func<IPlayerEntity, bool> DisplayCondition { get; set; }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>
        /// The title.
        /// </value>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the content.
        /// </summary>
        /// <value>
        /// The content.
        /// </value>
        public string Content { get; set; }

        /// <summary>
        /// Gets or sets the result.
        /// </summary>
        /// <value>
        /// The result.
        /// </value>
        public Action<IPlayerEntity> Result { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ConversationOption"/> is auto display.
        /// </summary>
        /// <value>
        ///   <c>true</c> if auto display; otherwise, <c>false</c>.
        /// </value>
        public bool AutoDisplay { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has been displayed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has been displayed; otherwise, <c>false</c>.
        /// </value>
        public bool HasBeenDisplayed { get; set; }

        /// <summary>
        /// Returns the title.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return this.Title;
        }
    }
}
