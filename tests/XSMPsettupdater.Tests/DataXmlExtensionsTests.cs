/*
 * Checks that CloneElement yields a detached copy of an element that can be added under another
 * document, while the original stays in its own document unchanged.
 */
using System.Linq;
using System.Xml.Linq;
using XSMPsettupdater.Helpers;
using Xunit;

namespace XSMPsettupdater.Tests
{
    public class DataXmlExtensionsTests
    {
        [Fact]
        public void CloneElement_CopiesLibraryEntryForAnotherDocument()
        {
            var backup = XDocument.Parse(
                "<Config><PropGroup id=\"usrLib\">" +
                "<UserLibrary path=\"C:\\libs\\a\">Lib A<Tag>x</Tag></UserLibrary>" +
                "</PropGroup></Config>");
            var source = backup.Descendants("PropGroup").Single().Element("UserLibrary");
            // Serialized before cloning, so the later asserts show the copy and the source match
            // in attribute, text and nested Tag.
            var sourceXml = source.ToString();
            var target = XDocument.Parse("<Config><PropGroup id=\"usrLib\"/></Config>");
            var targetGroup = target.Root.Element("PropGroup");

            var clone = source.CloneElement();

            // A null Parent shows the clone is detached, so adding it reparents only the copy.
            Assert.Null(clone.Parent);
            Assert.Equal(sourceXml, clone.ToString());
            targetGroup.Add(clone);
            Assert.Same(targetGroup, clone.Parent);
            // The source must still belong to backup after its clone joins target.
            Assert.Same(backup, source.Document);
            Assert.Equal(sourceXml, source.ToString());
            Assert.Equal(sourceXml, targetGroup.Element("UserLibrary").ToString());
        }
    }
}
