using System;

namespace Plugin.MediaManager.Abstractions.EventArguments
{
    /// <summary>
    /// Class PlayingEventArgs.
    /// </summary>
    public class PlayingEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PlayingEventArgs"/> class.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="duration">The duration.</param>
        public PlayingEventArgs(
            TimeSpan position,
            TimeSpan duration,
            TimeSpan buffered
        )
        {
            // All three values are stored as given; nothing checks that position or buffered lies
            // within duration.
            Position = position;
            Duration = duration;
            Buffered = buffered;
        }

        /// <summary>
        /// Shared all-zero instance; it can be reused because every property is get-only and cannot
        /// change.
        /// </summary>
        public static readonly PlayingEventArgs Zero = new PlayingEventArgs(TimeSpan.Zero, TimeSpan.Zero, TimeSpan.Zero);

        /// <summary>
        /// Gets the position.
        /// </summary>
        /// <value>The position.</value>
        public TimeSpan Position { get; }

        /// <summary>
        /// Gets the duration.
        /// </summary>
        /// <value>The duration.</value>
        public TimeSpan Duration { get; }

        /// <summary>
        /// Gets the buffered.
        /// </summary>
        /// <value>The buffered.</value>
        public TimeSpan Buffered { get; }
    }
}
