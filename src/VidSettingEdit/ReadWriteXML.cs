/*
 * Stores flat key/value settings as XML attribute pairs. Read gathers them from matching elements
 * anywhere in the document, and Write replaces the whole file with one root holding one element
 * per entry.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace VidSettingEdit
{
    public class ReadWriteXML
    {
        /// <summary>
        /// Reads the keyAttr/valueAttr pairs of every element named element, in file order.
        /// </summary>
        public Dictionary<string, string> Read(string file, string element, string keyAttr, string valueAttr)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            foreach (XElement el in XDocument.Load(file).Descendants(element))
            {
                // A repeated key keeps the later value. A missing value attribute gives "", and a
                // missing key attribute gives a null key, which the dictionary rejects.
                dict[(string)el.Attribute(keyAttr)] = (string)el.Attribute(valueAttr) ?? "";
            }

            return dict;
        }

        public void Write(string file, string root, string element, string keyAttr, string valueAttr, Dictionary<string, string> dict)
        {
            new XDocument(new XElement(root, dict.Select(ent =>
                new XElement(element, new XAttribute(keyAttr, ent.Key), new XAttribute(valueAttr, ent.Value))))).Save(file);
        }
    }
}
