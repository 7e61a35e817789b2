using System.Xml;
using System.Xml.Xsl;

namespace XSLBuilder
{
    /// <summary>
    /// Transforms an XML document into another with the XSL built by the mapper.
    /// </summary>
    public class XML2XMLTransformer
    {
        private XslCompiledTransform xslTransform;

        public XML2XMLTransformer(XmlDocument xsl)
        {
            xslTransform = new XslCompiledTransform();
            xslTransform.Load(xsl);
        }
    }
}
