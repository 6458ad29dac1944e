/*
 * Checks two AppCommon rules. GroupSortedObservableCollection keeps its items ordered by group and
 * gives one section per group. The Resource designer property returns the same text as
 * StringProvider.LoadString does for its key.
 */
using System.ComponentModel;
using AppCommon;
using AppCommon.Util;
using Xunit;

namespace Tests
{
    public class AppCommonRulesTests
    {
        private sealed class Item : IGroupable
        {
            public Item(string group, string name) { Group = group; Name = name; }
            /// <summary>
            /// The event accessors do nothing, so the collection never gets change notifications
            /// from these items, and a changed Group is never re-sorted.
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged { add { } remove { } }
            public string Group { get; set; }
            public string Name { get; }
        }

        [Fact]
        public void GroupSortedCollection_KeepsGroupsInOrder_AndFindsItemsBySection()
        {
            var items = new GroupSortedObservableCollection<Item>();
            items.Add(new Item("A", "a1"));
            items.Add(new Item("C", "c1"));
            items.Add(new Item("A", "a2"));
            items.Add(new Item("B", "b1"));

            // Items added out of group order come back sorted by group, and inside group A in the
            // order they were added: a1, then a2.
            Assert.Equal(new[] { "a1", "a2", "b1", "c1" }, System.Linq.Enumerable.Select(items, i => i.Name));
            Assert.Equal(3, items.GroupCount);
            Assert.Equal(2, items.ItemCountForGroup(0));
            Assert.Equal("b1", items.GetItem(1, 0).Name);
            Assert.Equal("c1", items.GetItem(2, 0).Name);

            // Removing or clearing keeps the sections in step; an empty first group is section 0.
            items.Remove(items.GetItem(1, 0));
            // With b1 gone, group B's section disappears, so C moves from section 2 to section 1.
            Assert.Equal((2, "c1"), (items.GroupCount, items.GetItem(1, 0).Name));
            items.Clear();
            Assert.Equal(0, items.GroupCount);
            items.Add(new Item("", "none"));
            items.Add(new Item("A", "a3"));
            // The empty group name sorts before "A", so "none" takes section 0 and "a3" takes
            // section 1.
            Assert.Equal(("none", "a3"), (items.GetItem(0, 0).Name, items.GetItem(1, 0).Name));
        }

        [Fact]
        public void Resource_ReturnsTextForADesignerKey()
        {
            Assert.False(string.IsNullOrWhiteSpace(Resource.DeviceAccessibilityLost));
            Assert.Equal(Resource.DeviceAccessibilityLost, StringProvider.LoadString("DeviceAccessibilityLost"));
        }
    }
}
