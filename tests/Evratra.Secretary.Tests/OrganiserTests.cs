namespace Evratra.Secretary.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Evratra.Secretary.Common;
    using Evratra.Secretary.Organise;
    using Xunit;

    /// <summary>
    /// The organiser store is process-wide: tests that open it share this collection.
    /// </summary>
    [Collection("Organiser")]
    public class OrganiserTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "orgtest-" + Guid.NewGuid().ToString("N"));
        private EvratraOrganiser org;

        public OrganiserTests()
        {
            Directory.CreateDirectory(dir);
            Open();
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private void Open()
        {
            org = new EvratraOrganiser();
            org.Initialize(Path.Combine(dir, "OrgDB"));
        }

        private static OrgItem NewGroup(string name, OrgItem parent)
        {
            OrgItem g = OrgItem.CreateNew();
            g.SetData(new DataMapGroup(name, g.ID).Data);
            parent.AddItem(g);
            return g;
        }

        private static string[] Ids(IEnumerable<OrgItem> items)
        {
            return items.Select(i => i.ID.ToString()).ToArray();
        }

        [Fact]
        public void LinksTagsAndMetaAreReadBackAfterReopening()
        {
            OrgItem g = NewGroup("Work", org.InSight);
            g.SetTag(OrgItem.SYS_TAG_IN_SIGHT);
            OrgItem a = OrgItem.CreateUnique(new DataMapFile("c:\\a\tb.txt").Data);
            OrgItem b = OrgItem.CreateUnique(new DataMapFolder("c:\\docs").Data);
            g.AddItem(b);
            g.AddItem(a);
            a.SetMeta(99, "17");
            org.SetTag(a, g.Tags.Keys.Single());
            b.SetData(new DataMapFolder("c:\\moved").Data);
            int gid = g.ID, aid = a.ID, bid = b.ID;

            Open();

            OrgItem g2 = OrgItem.Get(gid);
            Assert.NotSame(g, g2);
            Assert.Equal(OrgType.Group, g2.Type);
            Assert.Equal(new[] { bid.ToString(), aid.ToString() }, Ids(g2.Items));
            Assert.Same(OrgItem.Get(aid), OrgItem.GetUnique(new DataMapFile("C:\\A\tb.txt").Data));
            Assert.Null(OrgItem.GetUnique(new DataMapFolder("c:\\docs").Data));
            Assert.Equal(OrgType.Item, OrgItem.Get(bid).Type);
            Assert.Equal("17", OrgItem.Get(aid).GetMeta(99));
            Assert.True(OrgItem.Get(aid).IsTagged(OrgItem.SYS_TAG_IN_SIGHT));
            Assert.True(g2.Tags[OrgItem.SYS_TAG_IN_SIGHT]);
            Assert.Equal(new[] { "2", "3", "4", "1", "5" }, Ids(org.SystemRoot.Items));
            Assert.True(OrgItem.CreateNew().ID > bid);
        }

        [Fact]
        public void DataItemInTwoGroupsLeavesTheOrganiserWithItsLastGroup()
        {
            OrgItem g1 = NewGroup("One", org.SystemRoot);
            OrgItem g2 = NewGroup("Two", org.Important);
            OrgItem a = OrgItem.CreateUnique("FILE:c:\\a.txt");
            g1.AddItem(a);
            g2.AddItem(a);
            var deleted = new List<OrgItem>();
            org.orgItemDeleted += (s, e) => deleted.Add(e.Item);

            Assert.Equal(new[] { g1, g2 }, a.GetParents());
            Assert.Equal(new[] { "0,"+ g1.ID, "0,3," + g2.ID }, a.GetAscendantsTree().Select(p => string.Join(",", Ids(p))).ToArray());
            Assert.Equal(new[] { g1.ID, g2.ID, 0, 3 }, a.GetAscendants().Select(i => i.ID).ToArray());

            g1.RemoveItem(a);
            Assert.Empty(deleted);
            g2.RemoveItem(a);
            Assert.Equal(new[] { a }, deleted);
            Assert.False(a.HasHoldingParents());
            Assert.Same(a, OrgItem.GetUnique("FILE:c:\\a.txt"));
        }

        [Fact]
        public void TagsFollowMembershipOfTheSystemGroups()
        {
            OrgItem a = OrgItem.CreateUnique("FILE:c:\\a.txt");
            OrgItem g = NewGroup("G", org.SystemRoot);
            int changed = 0;
            org.orgItemPropertiesChanged += (s, e) => changed++;

            org.SetTag(a, OrgItem.SYS_TAG_IMPORTANT);
            org.SetTag(g, OrgItem.SYS_TAG_IMPORTANT);
            Assert.True(a.IsTagged(OrgItem.SYS_TAG_IMPORTANT));
            Assert.Contains(a, org.Important.Items);
            Assert.DoesNotContain(g, org.Important.Items);
            Assert.True(g.Tags[OrgItem.SYS_TAG_IMPORTANT]);

            org.Important.RemoveItem(a);
            Assert.False(a.IsTagged(OrgItem.SYS_TAG_IMPORTANT));
            Assert.Empty(a.Tags);
            Assert.Equal(3, changed);
        }

        [Fact]
        public void MovingAGroupKeepsItsIdAndChildren()
        {
            OrgItem from = NewGroup("From", org.SystemRoot);
            OrgItem to = NewGroup("To", org.SavedSearches);
            OrgItem g = NewGroup("G", from);
            OrgItem a = OrgItem.CreateUnique("FILE:c:\\a.txt");
            g.AddItem(a);
            var seen = new List<string>();
            org.orgItemRemoved += (s, e) => seen.Add("-" + e.Parent.ID);
            org.orgItemAdded += (s, e) => seen.Add("+" + e.Parent.ID);

            from.MoveItem(g, to);

            Assert.Equal(new[] { "-" + from.ID, "+" + to.ID }, seen);
            Open();
            Assert.Empty(OrgItem.Get(from.ID).Items);
            Assert.Equal(new[] { to.ID }, OrgItem.Get(g.ID).GetParents().Select(p => p.ID));
            Assert.Equal("0,1," + to.ID + "," + g.ID, string.Join(",", Ids(OrgItem.Get(a.ID).GetAscendantsTree().Single())));
        }

        [Fact]
        public void NestedRangesRaiseOneBeginAndOneEnd()
        {
            var seen = new List<string>();
            org.orgBeginRangeModification += (s, e) => seen.Add("begin " + org.InRangeModification);
            org.orgEndRangeModification += (s, e) => seen.Add("end " + org.InRangeModification);

            org.EndRangeModification();
            org.BeginRangeModification();
            org.BeginRangeModification();
            org.EndRangeModification();
            Assert.True(org.InRangeModification);
            org.EndRangeModification();
            org.EndRangeModification();

            Assert.Equal(new[] { "begin True", "end False" }, seen);
        }

        [Fact]
        public void StoreCountsAsFullAtItsCapacity()
        {
            org.Capacity = 20;
            Assert.False(org.DBMaxing());
            while (!org.DBMaxing())
                org.SystemRoot.AddItem(OrgItem.CreateNew());
            Assert.False(org.DBMax());
            org.SystemRoot.AddItem(OrgItem.CreateNew());
            Assert.True(org.DBMax());
        }
    }
}
