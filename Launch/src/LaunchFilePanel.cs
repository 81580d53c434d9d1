using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Launch
{
	/// <summary>
	/// One row of the set: the item's name (its path as tooltip), a close button and a context menu
	/// that remove it. While a row is dragged over it, <see cref="isBottom"/> tells whether the
	/// cursor is in its lower half.
	/// </summary>
	public class LaunchFilePanel : UserControl
	{
		public readonly MenuItem menuRemoveFromlist;
		public readonly Button closeFile;
		readonly TextBlock _name;
		string _itemPath;

		public bool isBottom { get; private set; }

		public LaunchFilePanel(string path, LaunchType type)
		{
			Type = type;
			AllowDrop = true;
			Background = Brushes.Transparent;
			_name = new TextBlock { VerticalAlignment = VerticalAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis, Margin = new Thickness(6, 0, 6, 0) };
			closeFile = new Button { Content = "\u2715", ToolTip = Properties.Strings.close, Padding = new Thickness(6, 0, 6, 0), Margin = new Thickness(2) };
			DockPanel.SetDock(closeFile, Dock.Right);
			var row = new DockPanel { MinHeight = 28 };
			row.Children.Add(closeFile);
			row.Children.Add(_name);
			Content = row;

			menuRemoveFromlist = new MenuItem { Header = ToolboxCommon.Properties.Strings.removeFromList };
			ContextMenu = new ContextMenu();
			ContextMenu.Items.Add(menuRemoveFromlist);

			DragOver += (s, e) => isBottom = e.GetPosition(this).Y > ActualHeight / 2;
			ItemPath = path;
		}

		public LaunchFilePanel(LaunchFile file) : this(file.LaunchPath, file.LaunchType)
		{
		}

		public LaunchType Type { get; }

		public string ItemPath
		{
			get { return _itemPath; }
			set
			{
				_itemPath = value;
				_name.Text = LaunchItem;
				ToolTip = value;
			}
		}

		/// <summary>The name shown: a file's or folder's own name, a link in full.</summary>
		public string LaunchItem
		{
			get
			{
				if (Type == LaunchType.Link || string.IsNullOrEmpty(_itemPath))
					return _itemPath;
				string name = Path.GetFileName(_itemPath.TrimEnd('\\', '/'));
				return string.IsNullOrEmpty(name) ? _itemPath : name;
			}
		}
	}
}
