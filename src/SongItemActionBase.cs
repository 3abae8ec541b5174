/*
 * Gives song action types a shared Android menu resource, a resource-id to action-type map and
 * Click as the tap action; subclasses supply visibility and invocation.
 */
using System.Collections.Generic;
using Music.D;

namespace Music
{
    public abstract class SongItemActionBase<T> : ItemActionBase<T>
    {
        /// <summary>
        /// Maps each menu item resource id to the integer action type it triggers; ids absent here
        /// produce no action from the inflater.
        /// </summary>
        private static readonly Dictionary<int, int> ReosourceIdToActionTypes = new Dictionary<int, int>
        {
            {2131231176, 5},
            {2131231173, 9},
            {2131231178, 10},
            {2131231177, 11},
            {2131231179, 12},
            {2131231189, 13},
            {2131231175, 14},
            {2131231174, 15},
            {2131231186, 3},
            {2131231192, 16},
        };

        public override int ClickActionType { get; } = (int)SongItemActionType.Click;

        public SongItemActionBase()
        {
            ItemActionInflater = new AndroidItemActionInflater<T>(AppResource.MenuResourceIds.song_item_actions, ReosourceIdToActionTypes, this);
        }

        public override AndroidItemActionInflater<T> ItemActionInflater { get; }
        /// <summary>
        /// Never assigned, so it reads as 0.
        /// </summary>
        public override int ContextMenuEnabledActionType { get; }
    }
}
