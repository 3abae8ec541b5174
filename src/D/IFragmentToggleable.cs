/*
 * Declares an event raised when a fragment's toggle control is clicked.
 */
using System;

namespace Music.D
{
    public interface IFragmentToggleable
    {
        event EventHandler FragmentToggleClicked;
    }
}
