using System;

using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.Functions.Registers;

namespace LANLETRA.HDT.Features.HTTraceDefinition
{
    public partial class HTTDefinitionController
    {
        /// <summary>
        /// For trigger 0 and trigger 1, the packet names of the set trigger subfields of one
        /// register, each followed by ", "; null for a trigger with none set.
        /// </summary>
        protected string[] GetTriggerSubfields(HDTGridTextBoxObject[] subfields)
        {
            string[] triggerFields = new string[2];
            string[] triggers = new string[] { HTDConstants.trigger0, HTDConstants.trigger1 };
            if (subfields != null)
            {
                foreach (HDTGridTextBoxObject subObject in subfields)
                {
                    RegisterField field = subObject.TargetData as RegisterField;
                    if (field == null || field.Description == null || subObject.Data == "" || Convert.ToUInt64(subObject.Data, 16) == 0)
                    {
                        continue;
                    }
                    for (int i = 0; i < triggers.Length; i++)
                    {
                        if (field.Description.EndsWith(triggers[i]))
                        {
                            // The longer match wins, so a capture "Probe Issued" is not shown as "Probe".
                            string name = HTPacketInfo.SubfieldToName(field.Description, HTPacketInfo.STARTSTOP_TRIGGER);
                            string capture = HTPacketInfo.SubfieldToName(field.Description, HTPacketInfo.CAPTURE_TRIGGER);
                            if (name == null || (capture != null && capture.Length > name.Length))
                            {
                                name = capture;
                            }
                            triggerFields[i] += (name == null ? field.Description : name) + ", ";
                        }
                    }
                }
            }
            return triggerFields;
        }
    }
}
