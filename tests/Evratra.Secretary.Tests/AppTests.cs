using System.Collections.Generic;
using System.Linq;
using Evratra.Secretary.App;
using Xunit;

namespace Evratra.Secretary.Tests
{
    public class AppTests
    {
        [Fact]
        public void HistoryVM_AddAfterBack_CutsTheForwardEntries()
        {
            HistoryVM<string> history = new HistoryVM<string>();
            Assert.Null(history.GetCurrent());
            List<string> changed = new List<string>();
            history.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            history.Add("a"); history.Add("b"); history.Add("c");
            history.Back(); history.Back(); history.Back();
            Assert.Equal("a", history.GetCurrent());
            Assert.False(history.IsBackEnabled);
            Assert.True(history.IsForwardEnabled);

            history.Add("d");
            history.Forward();
            Assert.Equal("d", history.GetCurrent());
            Assert.False(history.IsForwardEnabled);
            history.Back();
            Assert.Equal("a", history.GetCurrent());
            Assert.Contains("IsForwardEnabled", changed);
        }

        [Fact]
        public void PaneStateManager_FocusActivatesTheFocusedPaneAndItsChildOnly()
        {
            PaneState browse = new PaneState("T.Browse"), view = new PaneState("T.InView"), search = new PaneState("T.Search");
            foreach (PaneState p in new[] { browse, view, search }) PaneStateManager.RegisterPane(p);

            PaneStateManager.FocusPane("T.Browse");
            PaneStateManager.SetPaneRelation("T.Browse", "T.InView");
            Assert.Equal("T.Browse", PaneStateManager.GetFocusedPane());
            Assert.True(browse.IsPrimary);
            Assert.True(view.IsSecondary);
            Assert.False(search.IsActivated);

            PaneStateManager.FocusPane("T.Search");
            Assert.False(browse.IsFocused);
            Assert.False(view.IsActivated);
            Assert.True(search.IsPrimary);

            PaneStateManager.SetPaneRelation(null, "T.InView");
            Assert.False(browse.HasChild);
            Assert.Throws<KeyNotFoundException>(() => PaneStateManager.FocusPane("T.None"));
        }

        [Fact]
        public void ActionStack_CanDoFollowsItsContents()
        {
            ActionStack stack = new ActionStack();
            List<string> changed = new List<string>();
            stack.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            stack.PushAction(new IAction());
            Assert.True(stack.CanDo);
            stack.PopAction();
            Assert.False(stack.CanDo);
            Assert.Equal(new[] { "CanDo", "CanDo" }, changed);
        }

        [Fact]
        public void NaturalComparer_SortsNumbersByValue()
        {
            string[] names = { "File x20", "File xb", "File x2", "File xa", "File x1" };
            Assert.Equal(new[] { "File x1", "File x2", "File x20", "File xa", "File xb" }, names.OrderBy(n => n, new NaturalComparer()).ToArray());
        }
    }
}
