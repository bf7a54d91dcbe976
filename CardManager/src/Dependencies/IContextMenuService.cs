/*
 * Shows a context menu anchored to a view, where each string key maps to the Action it runs.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace CardManager.Dependencies
{
    public interface IContextMenuService
    {
        void ShowContextMenu(View viewRoot, Dictionary<string, Action> menuItems);
    }
}
