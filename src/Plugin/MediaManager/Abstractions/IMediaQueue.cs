using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using Plugin.MediaManager.Abstractions.Enums;

namespace Plugin.MediaManager.Abstractions
{
    /// <summary>
    /// The ordered files to play and which of them is current. Lists bind to it, so it reports its
    /// changes; PropertyChanged names Current when SetIndexAsCurrent moves the current file.
    /// </summary>
    public interface IMediaQueue : IList<IMediaFile>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        /// <summary>
        /// -1 while there is no current file.
        /// </summary>
        int Index { get; }
        IMediaFile Current { get; }
        RepeatType Repeat { get; set; }
        bool IsShuffled { get; set; }
        void SetIndexAsCurrent(int index);
    }
}
