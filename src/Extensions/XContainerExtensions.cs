/*
 * Collects attributes from a whole XML tree. For an element these are its own attributes plus its
 * descendants'; for a document, only its descendant elements' attributes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace SOSTAT.Services.Extensions
{
    public static class XContainerExtensions
    {
        public static IEnumerable<XAttribute> AllAttributes(this XContainer source)
        {
            return ((source as XElement)?.DescendantsAndSelf() ?? source.Descendants()).SelectMany(elementOrDescendant => elementOrDescendant.Attributes());
        }
    }
}
