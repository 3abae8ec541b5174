using System.Collections.ObjectModel;
using System.ComponentModel;
using Plugin.MediaManager.Abstractions;
using Plugin.MediaManager.Abstractions.Enums;

namespace Plugin.MediaManager
{
    /// <summary>
    /// Keeps the current index on the same file when files are inserted, removed or moved around
    /// it. Removing the current file makes the one after it current (the one before at the end).
    /// The index is set before the base raises its events, so handlers read the new Current.
    /// </summary>
    public class MediaQueue : ObservableCollection<IMediaFile>, IMediaQueue
    {
        private int index = -1;

        public int Index => index;

        public IMediaFile Current => index >= 0 && index < Count ? this[index] : null;

        public RepeatType Repeat { get; set; }

        public bool IsShuffled { get; set; }

        public void SetIndexAsCurrent(int index)
        {
            this.index = index;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Current)));
        }

        protected override void InsertItem(int i, IMediaFile item)
        {
            if (i <= index)
                index++;
            base.InsertItem(i, item);
        }

        protected override void RemoveItem(int i)
        {
            if (i < index || (i == index && index == Count - 1))
                index--;
            base.RemoveItem(i);
        }

        protected override void MoveItem(int oldIndex, int newIndex)
        {
            if (oldIndex == index)
                index = newIndex;
            else if (oldIndex < index && newIndex >= index)
                index--;
            else if (oldIndex > index && newIndex <= index)
                index++;
            base.MoveItem(oldIndex, newIndex);
        }

        protected override void ClearItems()
        {
            index = -1;
            base.ClearItems();
        }
    }
}
