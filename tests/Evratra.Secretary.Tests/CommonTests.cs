using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Evratra.Secretary.Common;
using Evratra.Secretary.Common.Collections;
using Evratra.Secretary.Common.Utils;
using Xunit;

namespace Evratra.Secretary.Tests
{
    public class CommonTests
    {
        [Fact]
        public void HistoryGoesBackAndForwardAndANewStateCutsTheForwardStates()
        {
            var live = new ArrayList { "a" };
            var history = new History<ArrayList>(true);
            history.AddState(live);
            live.Add("b");
            history.AddState(live);
            live.Add("c");
            history.AddState(live);

            history.Previous();
            history.Previous();
            Assert.Equal(new object[] { "a" }, history.CurrentItem.ToArray());
            Assert.False(history.HasPrevious());
            history.Next();
            Assert.Equal(2, history.CurrentItem.Count);

            history.AddState(new ArrayList { "d" });
            Assert.False(history.HasNext());
            history.Previous();
            Assert.Equal(new object[] { "a", "b" }, history.CurrentItem.ToArray());
        }

        [Fact]
        public void AddSortedInsertsInComparerOrderAndAppendsWithoutComparer()
        {
            var sorted = new DynamicSortedObservableCollection<string> { Comparer = StringComparer.OrdinalIgnoreCase };
            foreach (var s in new[] { "m", "b", "z", "a", "B" })
                sorted.AddSorted(s);
            Assert.Equal(new[] { "a", "b", "B", "m", "z" }, sorted);

            var plain = new DynamicSortedObservableCollection<object>();
            foreach (var o in new object[] { "m", null, "a" })
                plain.AddSorted(o);
            Assert.Equal(new object[] { "m", null, "a" }, plain);
        }

        [Fact]
        public void DataMapUtilsRoundTripsFilesFoldersGroupsAndMails()
        {
            string file = DataMapUtils.ToData(new LFile(@"C:\My Docs\a.txt"));
            Assert.Equal(new DataMapFile(@"C:\My Docs\a.txt").Data, file);
            Assert.Equal(new LFile(@"C:\My Docs\a.txt"), DataMapUtils.ToObject(file));

            string folder = DataMapUtils.ToData(new LFolder(@"C:\My Docs"));
            Assert.Equal(new DataMapFolder(@"C:\My Docs").Data, folder);
            Assert.Contains("FOLDER", folder);
            Assert.Equal(@"C:\My Docs", ((LFolder)DataMapUtils.ToObject(folder)).Path);

            string group = DataMapUtils.ToData(new LGroup("Plans: 2024", 17));
            var g = (LGroup)DataMapUtils.ToObject(group);
            Assert.Equal("Plans: 2024", g.Name);
            Assert.Equal(17, g.ID);
            var dmg = new DataMapGroup();
            dmg.Data = group;
            Assert.Equal("Plans: 2024", dmg.Name);
            Assert.NotEqual(group, DataMapUtils.ToData(new LGroup("Plans: 2024", 18)));

            var mail = new LMail { Subject = "Re: a|b", SentOn = new DateTime(2020, 5, 1) };
            mail.InternalPath = "ddoutlook://E1!!!S1";
            var back = (LMail)DataMapUtils.ToObject(DataMapUtils.ToData(mail));
            Assert.Equal("Re: a|b", back.Subject);
            Assert.Equal(mail.SentOn, back.SentOn);
            Assert.Equal("E1", back.EntryID);
            Assert.Equal("S1", back.StoreID);
        }

        [Fact]
        public void LFileEqualsByPathIgnoringCase()
        {
            var a = new LFile(@"C:\Docs\Report.doc");
            Assert.Equal(a, new LFile(@"c:\docs\report.DOC"));
            Assert.Equal(a.GetHashCode(), new LFile(@"c:\docs\report.DOC").GetHashCode());
            Assert.NotEqual(a, new LFile(@"C:\Docs\Report2.doc"));
            Assert.Equal(@"C:\Docs", a.ParentPath);
            Assert.Equal(@"C:\", new LFile(@"C:\a.txt").ParentPath);
            Assert.Equal(@"C:\", new LFolder(@"C:\").Name);
        }

        [Fact]
        public void UniqueListHoldsEachItemOnce()
        {
            var list = new UniqueList<int> { 3, 5, 3 };
            Assert.Equal(2, list.Count);
            list.Remove(3);
            Assert.DoesNotContain(3, list);
            list.Add(3);
            Assert.Equal(new[] { 5, 3 }, list);
        }

        [Serializable]
        internal class TabState
        {
            public object Obj;
            public Dictionary<string, int> Counts = new Dictionary<string, int>();
            [NonSerialized] public bool InMemory = true;
        }

        [Fact]
        public void SerializerRoundTripsSerializableGraphs()
        {
            string file = Path.GetTempFileName();
            try
            {
                var state = new TabState { Obj = new LFile(@"C:\x\a.txt") };
                state.Counts["tip"] = 3;
                new Serializer().Serialize(file, state);
                var back = (TabState)new Serializer().DeSerialize(file);
                Assert.Equal(new LFile(@"C:\x\a.txt"), back.Obj);
                Assert.Equal(3, back.Counts["tip"]);
                Assert.False(back.InMemory);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void GetAllFilesListsThePathAndEverythingBelowIt()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            string sub = Path.Combine(dir, "sub");
            string file = Path.Combine(sub, "a.txt");
            Directory.CreateDirectory(sub);
            File.WriteAllText(file, "x");
            try
            {
                Assert.Equal(new[] { dir, sub, file }, FileUtils.GetAllFiles(dir));
                Assert.Equal(new[] { file }, FileUtils.GetAllFiles(file));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
