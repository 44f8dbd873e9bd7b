/*
 * Deserializes XML into an object of a given type; the DataSet overload writes the set as XML to
 * memory and passes the decoded text to the string overload.
 */
using System;
using System.Text;
using System.Data;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace LANLETRA.HDT.Functions.DB
{
    #region Helper Class
    /// <summary>
    /// Summary description for XmlHeper.
    /// </summary>
    class XmlHelper
    {
        public static object Create(Type t, string xmlStr)
        {
            System.Xml.Serialization.XmlSerializer ser = new System.Xml.Serialization.XmlSerializer(t);
            XmlTextReader reader = new XmlTextReader(new System.IO.StringReader(xmlStr));
            // A null resolver keeps the reader from loading external entities or DTDs.
            reader.XmlResolver = null;
            object retVal = ser.Deserialize(reader);
            return retVal;
        }
        public static object Create(Type t, System.Data.DataSet ds)
        {
            MemoryStream ms = new MemoryStream();
            ds.WriteXml(ms);
            
            // GetBuffer may be longer than the data written, so only Length bytes are decoded.
            string s = Encoding.UTF8.GetString(ms.GetBuffer(), 0, (int)ms.Length);
            object retVal = XmlHelper.Create(t, s);
            return retVal;
        }
    }
    #endregion Helper Class
}
