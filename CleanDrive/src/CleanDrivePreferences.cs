/*
 * Stores the CleanDrive tool's settings as dependency properties and turns the saved check list
 * into CleanItemsType values. CheckedItems holds the list as a semicolon-joined string. Items
 * parses that string lazily into _items. addItem, removeItem and the Items setter edit _items, and
 * only saveItems writes the list back to the string; the setter calls it, the add and remove
 * methods do not.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using ToolboxCommon;
using CleanDriveCommon;

namespace CleanDrive
{
    [ToolName("CleanDrive")]
    class CleanDrivePreferences : ToolPreferences
    {
        /// <summary>
        /// A null default means nothing has been saved yet, so Items falls back to _defaultItems.
        /// </summary>
        public static readonly DependencyProperty CheckedItemsProp = DependencyProperty.Register("CheckedItems", typeof(String), typeof(CleanDrivePreferences), new PropertyMetadata(null));
        public static readonly DependencyProperty RemindCleanDriveProp = DependencyProperty.Register("RemindCleanDrive", typeof(bool), typeof(CleanDrivePreferences), new PropertyMetadata(true));

        /// <summary>
        /// Stays null until Items parses a saved string, or until an item is set, added or removed.
        /// </summary>
        private List<CleanItemsType> _items = null;
        private static readonly CleanItemsType[] _defaultItems = {CleanItemsType.UserTemp,
                                            CleanItemsType.BrowsersCaches,CleanItemsType.RecycleBin,
                                            CleanItemsType.SystemTemp};
        public string CheckedItems
        {
            get
            {
                return GetValue(CheckedItemsProp) as string;
            }
            set
            {
                SetValue(CheckedItemsProp, value);
            }
        }

        /// <summary>
        /// The toolbox reminds the user to clean the drive (CommonPreferences.CleanDriveShowNotifDate).
        /// </summary>
        public bool RemindCleanDrive
        {
            get { return (bool)GetValue(RemindCleanDriveProp); }
            set { SetValue(RemindCleanDriveProp, value); }
        }

        /// <summary>
        /// Parses once and caches: "UserTemp;RecycleBin" gives UserTemp and RecycleBin, names that
        /// fail Enum.TryParse are dropped, and an empty saved string yields no items. Until
        /// something is saved, the default set is returned and nothing is cached; otherwise each
        /// read returns a new array built from the cache.
        /// </summary>
        internal CleanItemsType[] Items
        {
            get
            {
                if (_items == null)
                {
                    if (CheckedItems == null)
                    {
                        return _defaultItems;
                    }

                    _items = new List<CleanItemsType>();
                    foreach (var name in CheckedItems.Split(new char[] { ';' }))
                    {
                        CleanItemsType itemType;
                        if (Enum.TryParse<CleanItemsType>(name, out itemType))
                        {
                            _items.Add(itemType);
                        }
                    }
                }

                return _items.ToArray();
            }
            set
            {
                _items = new List<CleanItemsType>(value);
                saveItems();
            }
        }

        /// <summary>
        /// Leaves CheckedItems untouched while _items is null, so the defaults are not written
        /// until the list has been parsed or edited.
        /// </summary>
        internal void saveItems()
        {
            if (_items != null)
            {
                CheckedItems = string.Join(";", _items);
            }
        }

        /// <summary>
        /// A list not yet built starts from the default set. Duplicates are ignored, and nothing is
        /// saved until saveItems runs.
        /// </summary>
        internal void addItem(CleanItemsType item)
        {
            if (_items == null)
            {
                _items = new List<CleanItemsType>(_defaultItems);
            }

            if (!_items.Contains(item))
            {
                _items.Add(item);
            }
        }

        internal void removeItem(CleanItemsType item)
        {
            if (_items == null)
            {
                _items = new List<CleanItemsType>(_defaultItems);
            }

            _items.Remove(item);
        }
    }
}
