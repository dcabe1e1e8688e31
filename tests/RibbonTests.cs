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
            var returns = new System.Collections.Generic.Dictionary<string, System.Type>
            {
                ["onLoad"] = typeof(void), ["onAction"] = typeof(void), ["getLabel"] = typeof(string), ["getContent"] = typeof(string),
                ["getVisible"] = typeof(bool), ["getEnabled"] = typeof(bool), ["getImage"] = typeof(Bitmap),
            };
            var callbacks = Host.RibbonXml.Descendants().Attributes().Where(a => returns.ContainsKey(a.Name.LocalName)).ToList();
            Assert.Equal(21, callbacks.Select(a => a.Value).Distinct().Count());
            foreach (var attribute in callbacks)
            {
                var method = typeof(CustomUI).GetMethod(attribute.Value);
                Assert.True(method != null, attribute.Value);
                Assert.Equal(returns[attribute.Name.LocalName], method.ReturnType);
                var parameter = attribute.Name.LocalName == "onLoad" ? typeof(IRibbonUI) : typeof(IRibbonControl);
                Assert.Equal(new[] { parameter }, method.GetParameters().Select(p => p.ParameterType));
            }
        }

        [Fact]
        public void GetImageReturnsABitmapForEveryControlThatAsksForOne()
        {
            var ids = Host.RibbonXml.Descendants().Where(e => e.Attribute("getImage") != null).Select(e => (string)e.Attribute("id")).ToList();
            Assert.Equal(14, ids.Count);
            Assert.All(ids, id => Assert.IsType<Bitmap>(Host.Ribbon.getImage(Host.Control(id))));
        }

        [Fact]
        public void StartTracksTheActiveWorkbookAndMakesItCurrent()
        {
            Assert.Equal(Host.Excel.ActiveWorkbook.Name, GlobalClass.currentWorkbookId);
            Assert.NotNull(GlobalClass.FindWorkbook(GlobalClass.currentWorkbookId));
        }
    }
}
