using System.Collections.Generic;
using System.Xml.Serialization;

namespace Mirilix.WelvoDor
{
    /// <summary>
    /// The plug-in's data for one document, kept beside it in a .bvl file: named lists of strings.
    /// </summary>
    public class BBParameters
    {
        public List<BBParameter> Items = new List<BBParameter>();

        public BBParameter GetParameter(string key)
        {
            return Items.Find(p => p.Key == key);
        }
    }

    public class BBParameter
    {
        [XmlAttribute]
        public string Key;

        public List<string> Data = new List<string>();

        public BBParameter()
        {
        }

        public BBParameter(string key)
        {
            Key = key;
        }
    }
}
