/*
 * Makes a toolbar item hideable by adding it to or removing it from the ToolbarItems of its
 * PageParent whenever the bindable ToolBarItemIsVisible changes. True adds the item if it is
 * absent, and false or null removes it. Nothing happens while PageParent is null. A pass delayed
 * by 100 ms after construction applies the current value once more.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CardManager
{
	public class HideableToolbarItem : ToolbarItem
	{
		private ContentPage m_pageParent = null;

		public static readonly BindableProperty ToolBarItemIsVisibleProperty = BindableProperty.Create(
			 "ToolBarItemIsVisible", typeof(bool?), typeof(HideableToolbarItem), null, BindingMode.TwoWay, null, OnIsVisibleChanged);

		public HideableToolbarItem()
		{
			InitVisibility();
		}

		private async void InitVisibility()
		{
			// The delay gives object initializers and bindings time to set PageParent and the
			// visibility before this first pass runs.
			await Task.Delay(100);
			OnIsVisibleChanged(this, false, ToolBarItemIsVisible);
		}

		public ContentPage PageParent
		{
			get { return m_pageParent; }
			set
			{
				if (Equals(m_pageParent, value))
				{
					return;
				}
				m_pageParent = value;
				OnPropertyChanged("PageParent");
			}
		}

		public bool? ToolBarItemIsVisible
		{
			get { return (bool?)GetValue(ToolBarItemIsVisibleProperty); }
			set
			{
				if (Equals(ToolBarItemIsVisible, value))
				{
					return;
				}
				SetValue(ToolBarItemIsVisibleProperty, value);
				OnPropertyChanged("ToolBarItemIsVisible");
			}
		}

		static void OnIsVisibleChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var item = bindable as HideableToolbarItem;

			// Without a parent page there is no list to edit, so the change is dropped; only the
			// delayed pass or a later change can apply it.
			if (item.PageParent == null)
			{
				return;
			}

			IList<ToolbarItem> toolbarItems = item.PageParent.ToolbarItems;

			// The Contains checks keep the item from being added twice or removed when it is
			// absent.
			if ((bool?)newValue == true && !toolbarItems.Contains(item))
			{
				toolbarItems.Add(item);
			}
			else if (newValue == null || (bool?)newValue == false)
			{
				if (toolbarItems.Contains(item))
				{
					toolbarItems.Remove(item);//hide
				}
			}
		}
	}
}
