/*
 * Turns a button into a drop-down trigger: each click opens or closes the attached context menu
 * directly below the button, and a click does nothing when no menu is set.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DralaNia.View
{
    public sealed class DropDownMenuButton : Button
    {
        public static readonly DependencyProperty DropDownContextMenuProperty =
            DependencyProperty.Register("DropDownContextMenu",
            typeof(ContextMenu), typeof(DropDownMenuButton), new UIPropertyMetadata(null));
        public ContextMenu DropDownContextMenu
        {
            get { return GetValue(DropDownContextMenuProperty) as ContextMenu; }
            set { SetValue(DropDownContextMenuProperty, value); }
        }

        protected override void OnClick()
        {
            if (DropDownContextMenu == null)
                return;

            // Target and placement are set again on every click, so the menu is positioned against
            // this button whatever they were set to before.
            DropDownContextMenu.PlacementTarget = this;
            DropDownContextMenu.Placement = PlacementMode.Bottom;
            // Flips IsOpen, so a click while the menu reports open closes it.
            DropDownContextMenu.IsOpen = !DropDownContextMenu.IsOpen;
        }
    }
}
