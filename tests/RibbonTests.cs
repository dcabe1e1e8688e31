/*
 * Checks the ribbon XML against the CustomUI class, and the states its callbacks report. Every
 * callback name must resolve to a public method of the expected shape, and every image callback
 * must give a bitmap. Group visibility and button enablement must follow sign-in, the workbook's
 * projects and the active cell's formula.
 */
using System.Drawing;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Office.Core;
using Xunit;

namespace Stratosphere.Tests
{
    public class RibbonTests : HostTest
    {
        [Fact]
        public void EveryCallbackInCustomUIXmlExistsWithTheSignatureItsAttributeNeeds()
        {
            // Maps each callback attribute to the return type its method must have. Attributes
            // outside this map are not checked.
            var returns = new System.Collections.Generic.Dictionary<string, System.Type>
            {
                ["onLoad"] = typeof(void), ["onAction"] = typeof(void), ["getLabel"] = typeof(string), ["getContent"] = typeof(string),
                ["getVisible"] = typeof(bool), ["getEnabled"] = typeof(bool), ["getImage"] = typeof(Bitmap),
            };
            var callbacks = Host.App.RibbonXml.Descendants().Attributes().Where(a => returns.ContainsKey(a.Name.LocalName)).ToList();
            // Several controls can share one callback, so distinct names are counted; 21 pins how
            // many the XML uses.
            Assert.Equal(21, callbacks.Select(a => a.Value).Distinct().Count());
            foreach (var attribute in callbacks)
            {
                // GetMethod by name finds only public methods, and it throws if the name is
                // overloaded.
                var method = typeof(CustomUI).GetMethod(attribute.Value);
                Assert.True(method != null, attribute.Value);
                Assert.Equal(returns[attribute.Name.LocalName], method.ReturnType);
                // onLoad takes the IRibbonUI; every other callback takes the IRibbonControl it was
                // raised for.
                var parameter = attribute.Name.LocalName == "onLoad" ? typeof(IRibbonUI) : typeof(IRibbonControl);
                Assert.Equal(new[] { parameter }, method.GetParameters().Select(p => p.ParameterType));
            }
        }

        [Fact]
        public void GetImageReturnsABitmapForEveryControlThatAsksForOne()
        {
            var controls = Host.App.Controls.Where(e => e.Attribute("getImage") != null).ToList();
            // 14 pins how many controls ask for an image.
            Assert.Equal(14, controls.Count);
            Assert.All(controls, c => Assert.IsType<Bitmap>(Host.App.Call(c, "getImage")));
        }

        [Fact]
        public void StartTracksTheActiveWorkbookAndMakesItCurrent()
        {
            Assert.Equal(Host.App.Excel.ActiveWorkbook.Name, GlobalClass.currentWorkbookId);
            Assert.NotNull(Host.Workbook);
        }

        [Fact]
        public void GroupsShowAndButtonsEnableAsSignInWorkbookAndActiveCellAllow()
        {
            bool Visible(string id) => Host.App.Visible(Host.App.Control(id));
            bool Enabled(string id) => Host.App.Enabled(Host.App.Control(id));

            Host.SignOut();
            Assert.False(Visible("grpProjects"));
            Assert.False(Enabled("btnSettings"));
            Assert.False(Visible("stratosphereMenu"));

            GlobalClass.SetJsonWebToken(Host.Token);
            // isLoggedIn is left null rather than true, yet with the token kept the checks below
            // still expect the signed-in state.
            GlobalClass.isLoggedIn = null;
            Host.Workbook.Projects.Clear();
            Assert.True(Visible("grpProjects"));
            Assert.True(Enabled("btnSettings"));
            // The workbook has no projects yet, so the layer group is hidden and refresh is
            // disabled.
            Assert.False(Visible("grpLayers"));
            Assert.False(Enabled("btnRefreshProjects"));

            // This formula adds proj2001 and makes the active cell an add-in formula, which shows
            // the layer group and enables the view buttons.
            Host.Type("A1", "=StratosphereArea(\"proj2001\", \"lay3001\")");
            Assert.True(Visible("grpLayers"));
            Assert.True(Enabled("btnRefreshProjects"));
            Assert.True(Enabled("btnViewLayer"));
            Assert.True(Visible("viewProjectButton"));

            // An active cell holding a formula that is not the add-in's disables project viewing
            // and hides layer viewing again.
            Host.Type("A2", "=SUM(A1)");
            Assert.False(Enabled("btnViewProject"));
            Assert.False(Visible("viewLayerButton"));
        }
    }
}
