/*
 * Turns clicks on its menu items into ItemSelected and ItemRequested events. Each item's
 * DataContext must be a boxed int index, and the remove-all item raises ItemRequested with no
 * index.
 */
using cytaRia;
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Controls;

namespace App.Views
{
    public sealed partial class SelectionMenu : UserControl
    {
        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        public SelectionMenu()
        {
            InitializeComponent();
        }

        void OnRemoveCurrentActor(object sender, RoutedEventArgs e)
        {
            // A null or non-int DataContext makes this cast throw.
            int actorIndex = (int)(((MenuItem)sender).DataContext);
            DelegateHelper.RaiseEvent(this, ItemSelected, new ItemSelectedEventArgs(actorIndex));
        }

        /// <summary>
        /// Carries either an item index or a flag that only the parameterless constructor sets, in
        /// which case the index stays 0.
        /// </summary>
        public sealed class ItemSelectedEventArgs : EventArgs
        {
            bool isRemoveAllClicked;
            readonly int actorIndex;

            public ItemSelectedEventArgs(int trackerIndex)
            {
                this.actorIndex = trackerIndex;
                SetIsRemoveAllClicked(false);
            }

            public ItemSelectedEventArgs()
            {
                SetIsRemoveAllClicked(true);
            }

            /// <summary>
            /// True only for args built by the parameterless constructor, which lets ItemRequested
            /// handlers tell remove-all apart from a single index.
            /// </summary>
            public bool GetIsRequest() => isRemoveAllClicked;

            void SetIsRemoveAllClicked(bool value) => isRemoveAllClicked = value;

            public int GetItemIndex() => actorIndex;
        }

        public event EventHandler<ItemSelectedEventArgs> ItemRequested;

        void OnRequestActor(object sender, RoutedEventArgs e)
        {
            var i = (int)(((MenuItem)sender).DataContext);
            DelegateHelper.RaiseEvent(this, ItemRequested, new ItemSelectedEventArgs(i));
        }

        void OnRemoveAllActor(object sender, RoutedEventArgs e)
        {
            DelegateHelper.RaiseEvent(this, ItemRequested, new ItemSelectedEventArgs());
        }
    }
}
