/*
 * Node of a folder tree, nested through Nodes, carrying a display name, item count, entry id, File
 * value and an icon looked up by resource key. Checking or unchecking a node pushes the value into
 * every child. Each child's own change handler passes it further, so the whole subtree follows.
 */
using System.Collections.ObjectModel;
using Avalonia;
using Avalonia.Media;
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;

namespace BelveNia.Models
{
    public partial class TreeNode : ObservableObject
    {
        [ObservableProperty] public bool isChecked;

        public ObservableCollection<TreeNode> Nodes { get; set; }
        public StreamGeometry Icon { get; set; }
        public string Name { get; set; }
        public int Count { get; set; }
        public string EntryIdString { get; set; }
        public string File { get; set; }
        public string FolderType { get; set; }
        /// <summary>
        /// A root is recognised by its icon key. The constructor taking subNodes leaves IconName
        /// unset, so nodes it builds never count as roots.
        /// </summary>
        public bool IsRootNode => IconName == "PersonMailRegular";
        public string IconName { get; private set; }
        public bool IsIconVisible { get; set; }
        public bool IsCountVisible { get; set; }
        public TreeNode()
        {
            Name = "";
            File = "";
            EntryIdString = "";
            Nodes = new ObservableCollection<TreeNode>();
        }


        public TreeNode(string name, string file, string entryIdString, int count, string iconName = "FolderRegular", bool isIconVisible = true, bool isCountVisible = true, string folderType = "")
        {
            Name = name;
            File = file;
            EntryIdString = entryIdString;
            Count = count;
            Nodes = new ObservableCollection<TreeNode>();
            FolderType = folderType;
            IsIconVisible = isIconVisible;
            IsCountVisible = isCountVisible;
            IconName = iconName;
            // Requires a running Application. A resource that is not a StreamGeometry makes the
            // cast throw, while a missing key leaves Icon null.
            if (Application.Current.TryFindResource(iconName, out var resource))
            {
                Icon = (StreamGeometry)resource;
            }
        }

        public TreeNode(string name, string file, string entryIdString, int count, ObservableCollection<TreeNode> subNodes, string iconName = "FolderRegular", bool isIconVisible = true, bool isCountVisible = true)
        {
            Name = name;
            File = file;
            EntryIdString = entryIdString;
            Count = count;
            // Stores the caller's collection itself, so later changes to it show up in this node.
            Nodes = subNodes;
            IsIconVisible = isIconVisible;
            IsCountVisible = isCountVisible;
            if (Application.Current.TryFindResource(iconName, out var resource))
            {
                Icon = (StreamGeometry)resource;
            }
        }

        partial void OnIsCheckedChanged(bool value)
        {
            // Setting a child to the value it already holds raises no change, so the recursion
            // stops there. A child's change does not update its parent.
            foreach (var node in Nodes)
            {
                node.IsChecked = value;
            }
        }
    }
}
