using System;
using System.Collections.ObjectModel;

namespace ToolboxCommon
{
    /// <summary>Extensions of the collections the tools keep.</summary>
    public static class Ext
    {
        /// <summary>The index of the first item that matches, or -1.</summary>
        public static int findIndex<T>(this ObservableCollection<T> items, Func<T, bool> match)
        {
            for (int i = 0; i < items.Count; i++)
                if (match(items[i]))
                    return i;
            return -1;
        }
    }
}
