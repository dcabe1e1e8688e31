/*
 * Drives the add-in's worksheet functions, layer menus and buttons in the host's single workbook
 * against the seeded server, then checks cell values, formulas and the layers cached for the
 * current workbook. Most tests start with Host.NewWorkbookSignedIn, which empties the workbook's
 * project list, so a project appears only after a formula refers to it. The test that needs live
 * updates uses Host.SignIn and ends with Host.SignOut. Tests run one at a time in the same
 * workbook, and each writes to its own column so that cells left by one test do not change
 * another's results.
 */
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Stratosphere.Tests
{
    public class LayerTests : HostTest
    {
        [Fact]
        public void FormulasShowTheLayersTitleAndMeasurementsAndAddItsProject()
        {
            Host.NewWorkbookSignedIn();
            Assert.Equal("A", Host.Type("E1", "=StratosphereTitle(\"proj2001\", \"lay3001\")"));
            // Numeric cell values come back as decimal, so the expected values are decimal
            // literals.
            Assert.Equal(44.2m, Host.Type("E2", "=StratosphereLength(\"proj2001\", \"lay3001\")"));
            Assert.Equal(6m, Host.Type("E3", "=StratosphereCount(\"proj2001\", \"lay3001\")"));
            // An unknown layer shows 0 rather than an error, and it still refers to proj2001.
            Assert.Equal(0m, Host.Type("E4", "=StratosphereArea(\"proj2001\", \"nosuchlayer\")"));
            // Four formulas on the same project add it to the workbook only once.
            Assert.Equal(new[] { "proj2001" }, Host.Workbook.Projects.Select(p => p.Id));

            // A cell of an unknown layer makes every recalculation read the project's layers anew: clear it
            Host.Type("E4", "");
        }

        [Fact]
        public void ChoosingALayerFromTheAreaMenuPutsItsFormulaIntoTheActiveCell()
        {
            Host.NewWorkbookSignedIn();
            // This formula puts proj2001 into the workbook, which makes the Area menu list that
            // project's layers.
            Host.Type("C1", "=StratosphereTitle(\"proj2001\", \"lay3001\")");
            Host.App.Excel.Select("C3");
            // lay3002 is the layer titled B.
            Assert.Contains(Host.App.OpenMenu("mnuArea"), i => (string)i.Attribute("label") == "B");
            Host.App.Click("layer-area-lay3002");
            Assert.Equal("=StratosphereArea(\"proj2001\", \"lay3002\")", Host.App.Excel.ActiveCell.Formula);
            // The inserted formula is calculated at once, giving lay3002's seeded area.
            Assert.Equal(80.25m, Host.App.Excel.ActiveCell.Value);
        }

        [Fact]
        public void AddNewAreaCreatesTheNextFreePresetLayerForEachSelectedCellOnce()
        {
            // Subscribed, with one live update handled first: the new layers' layer_added messages race the REST replies
            Host.SignIn();
            // D1 follows lay3001, so LiveUpdateHandled can tell from D1's value when a published
            // update has been handled.
            Host.Type("D1", "=StratosphereArea(\"proj2001\", \"lay3001\")");
            LiveUpdateHandled(200);
            // With two cells selected, the new-layer click creates one layer for each cell.
            Host.App.Excel.Select("D2", "D3");
            Host.App.OpenMenu("mnuArea");
            Host.App.Click("project-proj2001-new-layer-Area");
            // With the default letter preset starting at A, and A and B already taken in proj2001,
            // the next free titles are C and D, in cell order.
            Assert.Equal(new[] { "C", "D" }, TitlesIn("Area", "proj2001", "D2", "D3"));
            // A new layer starts with area 0, the value the server gives it.
            Assert.Equal(0m, Host.App.Excel.Range("D2").Value);

            // Messages are handled in order: once a later update is, both layer_added messages are
            LiveUpdateHandled(300);
            var ids = GlobalClass.FindProject(GlobalClass.currentWorkbookId, "proj2001").Layers.Select(l => l.Id).ToList();
            // Single fails if the cache holds a layer id twice, which would happen if a
            // layer_added message added a second copy of a layer the REST reply had already
            // cached.
            Assert.All(new[] { "D2", "D3" }, c => Assert.Single(ids, id => Host.App.Excel.Range(c).Formula.Contains(id)));
            Host.SignOut();
        }

        /// <summary>
        /// Publishes a layer_updated message for lay3001 with the given area and returns only after
        /// D1 shows that area and a full recalculation has finished.
        /// </summary>
        private static void LiveUpdateHandled(decimal area)
        {
            Assert.True(GlobalClass.PubSubPublish(new { action = "layer_updated", values = new { id = "lay3001", projectId = "proj2001", title = "A", area, length = 44.2, count = 6 } }));
            // area.Equals matches only a decimal cell value of the same amount. WaitFor polls
            // every 50 ms for up to 200 tries, about 10 s, before its assert fails.
            Host.WaitFor(() => area.Equals(Host.App.Excel.Range("D1").Value));
            Host.App.Excel.CalculateFull(); // one at a time: this waits for the update's own recalculation to end
        }

        [Theory]
        [InlineData(0, "Y", "Y Z AA")]
        [InlineData(1, "9", "9 10")]
        public void PresetNamesCountOnInLettersOrNumbers(int type, string start, string expected)
        {
            Host.NewWorkbookSignedIn();
            // K1 puts proj2002 into the workbook, so the Count menu offers its new-layer item.
            Host.Type("K1", "=StratosphereTitle(\"proj2002\", \"lay3003\")");
            // One cell is selected for each expected name: "Y Z AA" selects K2 to K4, and "9 10"
            // selects K2 and K3.
            var cells = new[] { "K2", "K3", "K4" }.Take(expected.Split(' ').Length).ToArray();
            Host.App.Excel.Select(cells);
            Properties.Settings.Default.LayerNamePresetType = type;
            Properties.Settings.Default.LayerNamePresetValue = start;
            try
            {
                Host.App.OpenMenu("mnuCount");
                Host.App.Click("project-proj2002-new-layer-Count");
            }
            finally
            {
                // These are restored even if the click throws, so later tests keep creating letter
                // titles from A.
                Properties.Settings.Default.LayerNamePresetType = 0;
                Properties.Settings.Default.LayerNamePresetValue = "A";
            }

            Assert.Equal(expected.Split(' '), TitlesIn("Count", "proj2002", cells));
        }

        [Fact]
        public void RefreshRereadsTheLayersAndRecalculates()
        {
            Host.NewWorkbookSignedIn();
            Host.Type("F1", "=StratosphereArea(\"proj2002\", \"lay3003\")");
            // The change is made only to the cached layer, not on the server. The recalculation
            // showing 1 proves the formulas read the cache.
            Host.Layer("proj2002", "lay3003").Area = 1;
            Host.App.Excel.CalculateFull();
            Assert.Equal(1m, Host.App.Excel.Range("F1").Value);
            Host.App.Click("btnRefreshProjects");
            // Refresh replaces the cache with the server's seeded value of 950.
            Assert.Equal(950m, Host.App.Excel.Range("F1").Value);
        }

        [Fact]
        public void CellMenuListsProjectsAndLayersThenInsertsFormulasAndAddsLayers()
        {
            Host.NewWorkbookSignedIn();
            Host.Type("H1", "=StratosphereTitle(\"proj2001\", \"lay3001\")");
            Host.Type("H2", "=StratosphereTitle(\"proj2002\", \"lay3003\")");
            // The menu lists projects only after H1 and H2 have put both projects into the
            // workbook.
            var ids = Host.App.OpenMenu("stratosphereMenu").Select(i => (string)i.Attribute("id")).ToList();
            Assert.Equal(new[] { "selectProjectsButton", "addNewProjectButton" }, ids.Take(2));
            Assert.Contains("projectMenu_proj2002", ids);

            // Item ids follow the pattern insertStratosphereFormula-{type}-{project}-{layer}.
            Host.App.Click("insertStratosphereFormula-Count-proj2002-lay3003");
            Assert.Equal("=StratosphereCount(\"proj2002\", \"lay3003\")", Host.App.Excel.ActiveCell.Formula);
            Assert.Equal(1m, Host.App.Excel.ActiveCell.Value);

            Host.App.Click("length-proj2002");
            // This item creates a new layer in proj2002 and inserts its length formula. The new
            // layer's id is generated, so only its lay prefix and word characters are matched.
            Assert.Matches("^=StratosphereLength\\(\"proj2002\", \"lay\\w+\"\\)$", Host.App.Excel.ActiveCell.Formula);
        }

        [Fact]
        public void ViewButtonsOpenTheWebAppOnlyForTheAddInsFormulas()
        {
            var views = new[] { "btnViewProject", "btnViewLayer", "viewProjectButton", "viewLayerButton" };
            Host.NewWorkbookSignedIn();
            // G1 holds a formula that is not the add-in's, so every view button does nothing and
            // throws nothing.
            Host.Type("G1", "=SUM(A1)");
            Assert.All(views, id => Assert.Null(Record.Exception(() => Host.App.Click(id))));

            // Opening the URL: Mono here cannot shell-open a URL and says so with a Win32Exception
            Host.Type("G2", "=StratosphereArea(\"proj2001\", \"lay3001\")");
            Assert.All(views, id => Assert.IsType<Win32Exception>(Record.Exception(() => Host.App.Click(id))));
        }

        [Fact]
        public void LayerMenusSayWhenThereIsNoProjectOrNoWorkbook()
        {
            Host.NewWorkbookSignedIn();
            // The workbook has no projects, so the Count menu comes back empty and the message
            // shown says why.
            Assert.Contains("could not find an active project", User.MessageOf(() => Assert.Empty(Host.App.OpenMenu("mnuCount"))));

            var current = GlobalClass.currentWorkbookId;
            // No workbook has this name, so lookups of the current workbook find nothing. The
            // finally block restores the real id so later tests find Host.Workbook again.
            GlobalClass.currentWorkbookId = "Closed";
            try
            {
                Assert.Contains("could not find an active workbook", User.MessageOf(() => Assert.Empty(Host.App.OpenMenu("stratosphereMenu"))));
            }
            finally
            {
                GlobalClass.currentWorkbookId = current;
            }
        }

        /// <summary>
        /// Reads the layer id from each cell's formula when the formula is exactly of the given
        /// type and project. For example, =StratosphereArea("proj2001", "lay3002") gives lay3002
        /// and then that layer's cached title. A cell that does not match gives an empty id, and
        /// the ?. yields null if no layer is found.
        /// </summary>
        private static string[] TitlesIn(string type, string projectId, params string[] cells) => cells
            .Select(c => Regex.Match(Host.App.Excel.Range(c).Formula, $"^=Stratosphere{type}\\(\"{projectId}\", \"(\\w+)\"\\)$").Groups[1].Value)
            .Select(id => Host.Layer(projectId, id)?.Title)
            .ToArray();
    }
}
