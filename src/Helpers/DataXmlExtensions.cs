/*
 * Deep-copies an element: same name and attributes, child elements copied recursively, other child
 * nodes passed through unchanged.
 */
using System.Linq;
using System.Xml.Linq;

namespace XSMPsettupdater.Helpers
{
    public static class DataXmlExtensions
    {
        public static XElement CloneElement(this XElement element)
        {
            return new XElement(element.Name,
                element.Attributes(),
                element.Nodes().Select(n => n is XElement e ? e.CloneElement() : n));
        }
    }
}
