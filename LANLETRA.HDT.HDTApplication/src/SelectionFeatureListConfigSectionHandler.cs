/*
 * Turns a FeatureList configuration section into a SelectionFeatureListConfigSection that holds
 * one SelectionFeatureListConfigMembers per child element, each filled from that element's
 * attributes. Any parse or conversion error is logged, and the whole section then comes back as
 * null.
 */
using LANLETRA.HDT.Functions;
using System;
using System.Collections;
using System.Configuration;
using System.Xml;

namespace LANLETRA.HDT.HDTApplication
{
  public class SelectionFeatureListConfigSectionHandler : IConfigurationSectionHandler
  {
    public virtual object Create(object parent, object configContext, XmlNode section)
    {
      try
      {
        ArrayList arrayList = new ArrayList();
        XmlDocument xmlDocument = new XmlDocument();
        // No resolver is set, so the copied XML cannot pull in external documents or entities.
        xmlDocument.XmlResolver = null;
        xmlDocument.LoadXml(section.OuterXml);
        // The root element must be named FeatureList; otherwise node is null, the next line
        // throws, and the catch returns null.
        XmlNode node = xmlDocument.SelectSingleNode("FeatureList");
        if (node.HasChildNodes)
        {
          for (int index = 0; index < node.ChildNodes.Count; ++index)
          {
            SelectionFeatureListConfigMembers listConfigMembers = new SelectionFeatureListConfigMembers();
            // Comment and whitespace children are skipped, and the object made above for them is
            // discarded.
            if (node.ChildNodes[index].NodeType == XmlNodeType.Element)
            {
              // Attributes not matched below are ignored, and missing ones leave the members'
              // default values.
              foreach (XmlAttribute attribute in (XmlNamedNodeMap) node.ChildNodes[index].Attributes)
              {
                if (attribute.Name == "FeatureName")
                  listConfigMembers.FeatureName = attribute.Value;
                if (attribute.Name == "GroupName")
                  listConfigMembers.GroupName = attribute.Value;
                else if (attribute.Name == "Form")
                  listConfigMembers.FormName = attribute.Value;
                else if (attribute.Name == "Controller")
                  listConfigMembers.ControllerName = attribute.Value;
                else if (attribute.Name == "LowKeyRev")
                  listConfigMembers.LowKeyRevision = Convert.ToInt32(attribute.Value);
                else if (attribute.Name == "HighKeyRev")
                  listConfigMembers.HighKeyRevision = Convert.ToInt32(attribute.Value);
                else if (attribute.Name == "Assembly")
                  listConfigMembers.Assembly = attribute.Value;
                else if (attribute.Name == "ImageIndex")
                  listConfigMembers.ImageIndex = Convert.ToInt32(attribute.Value);
                else if (attribute.Name == "Selector")
                  listConfigMembers.Selector = (SelectorType) Enum.Parse(typeof (SelectorType), attribute.Value);
                else if (attribute.Name == "Guid")
                  listConfigMembers.Guid = attribute.Value;
              }
              arrayList.Add((object) listConfigMembers);
            }
          }
        }
        return (object) new SelectionFeatureListConfigSection(arrayList);
      }
      catch (Exception ex)
      {
        // One bad value, such as LowKeyRev="abc" or an unknown Selector name, discards every
        // feature, not just that one.
        Logger.log.Error((object) ex.Message.ToString());
        return (object) null;
      }
    }
  }
}
