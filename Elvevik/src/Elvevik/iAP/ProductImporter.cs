/*
 * Reads product definitions from XML into a list of a Store.Product subtype. Each Product element
 * becomes one new T with its ProductId attribute copied, and then HandleGameSpecificXML lets a
 * subclass read further fields. The path and byte-array overloads only open a stream and pass it
 * to Import(Stream).
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using System.IO;

using System.Linq;

namespace Elvevik.iAP
{
    public class ProductImporter<T> where T : Store.Product, new()
    {
        public ProductImporter ()
        {
        }

        public List<T> Import(string xmlPath)
        {
            // Application.dataPath is prefixed with no separator added, so xmlPath needs its own
            // leading slash, and FileMode.Open throws if the file does not exist.
            xmlPath =  UnityEngine.Application.dataPath + xmlPath;
            using FileStream fs = new FileStream(xmlPath, FileMode.Open, FileAccess.Read);
            if (fs.CanRead)
            {
                return Import(fs);
            }
            return null;
        }
        
        public List<T> Import(byte[] data)
        {
            MemoryStream strm = new MemoryStream(data);
            if (strm.CanRead)
            {
                return Import(strm);
            }
            return null;
        }
        
        public List<T> Import(Stream strm)
        {
            List<T> productList = new List<T>();
            XmlReaderSettings settings = new XmlReaderSettings();
            // With no resolver set, the reader does not fetch external DTDs or entities that the
            // XML refers to.
            settings.XmlResolver = null;
            using XmlReader reader = XmlReader.Create(strm, settings);
            XPathDocument doc = new XPathDocument(reader);
            if (doc != null)
            {
                XPathNavigator nav = doc.CreateNavigator();
                // Selects Product elements at any depth, in document order.
                XPathExpression expr = XPathExpression.Compile("//Product");
                XPathNodeIterator productsIter = nav.Select(expr);
                foreach (XPathNavigator productNav in productsIter)
                {
                    T product = new T();
                    
                    product.ProductIdentifier = GetAttributeValue(productNav, "@ProductId");
                    // A missing or empty ProductId leaves the identifier null, and the product is
                    // still added after the warning.
                    if (product.ProductIdentifier == null) UnityEngine.Debug.LogWarning("ProductID is missing!");

                    HandleGameSpecificXML(product, productNav);
    
                    productList.Add(product);
                }
            }
            return productList;
        }
        
        protected string GetAttributeValue(XPathNavigator nav, string attributeName)
        {
            XPathNavigator attr = nav.SelectSingleNode(attributeName);
            string attrVal = null;
            if (attr != null && !string.IsNullOrEmpty(attr.Value))
            {
                attrVal = attr.Value;
            }
            return attrVal;
        }
    
        protected virtual void HandleGameSpecificXML(T product, XPathNavigator navigator)
        {
            // Derived class should override to provide game specific import
        }
    }
}
