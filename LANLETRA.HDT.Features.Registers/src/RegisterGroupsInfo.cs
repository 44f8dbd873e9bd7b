/*
 * Describes one named group of grid objects for the register views: its three-level view array,
 * list or table layout, column and row headers, sort flag and weight. It serializes each of these
 * fields under its own name. Its equality compares only the shape of the view array and the Name
 * of each grid object, not any values.
 */
using LANLETRA.HDT.HDTLib;

using System;
using System.Runtime.Serialization;

namespace LANLETRA.HDT.Features.Registers
{
    [Serializable]
    public enum REG_VIEW_TYPE : int { VIEW_TABLE, VIEW_LIST };

    [Serializable]
    public class RegisterGroupsInfo : ISerializable
    {
        public bool sortable = false;
        public HDTGridTextBoxObject[][][] view;
        public string name;
        public REG_VIEW_TYPE type;
        public string[] colHeaders;
        public string[] rowHeaders;
        /// <summary>
        /// Weight ranks groups, and -1 means none was set; the I/O APIC controller sets 1 and 2.
        /// </summary>
        public int Weight = -1;

        public RegisterGroupsInfo()
        {
        }

        //Serialization
        public RegisterGroupsInfo(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            this.sortable = false;
            this.Weight = -1;
            
            // Every key must be present in the stream, and GetValue throws when one is missing, so
            // the defaults set just above are always overwritten.
            this.view = (HDTGridTextBoxObject[][][])info.GetValue("view", typeof(HDTGridTextBoxObject[][][]));
            this.sortable = (bool)info.GetValue("sortable", typeof(Boolean));
            this.name = (String)info.GetValue("name", typeof(String));
            this.type = (REG_VIEW_TYPE)info.GetValue("type", typeof(REG_VIEW_TYPE));
            this.colHeaders = (String[])info.GetValue("colHeaders", typeof(String[]));
            this.rowHeaders = (String[])info.GetValue("rowHeaders", typeof(String[]));
            this.Weight = (int)info.GetValue("Weight", typeof(int));
        }

        //ISerializable
        public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            info.AddValue("view", this.view);
            info.AddValue("sortable", this.sortable);
            info.AddValue("name", this.name);
            info.AddValue("type", this.type);
            info.AddValue("colHeaders", this.colHeaders);
            info.AddValue("rowHeaders", this.rowHeaders);
            info.AddValue("Weight", this.Weight);
        }

        /// <summary>
        /// Walks this view array and requires the other group to have matching outer and inner
        /// sizes and Names at each slot. The first mismatch sets the result to false and stops the
        /// outer loops.
        /// </summary>
        public override bool Equals(object obj)
        {

            bool retCode = true;

            if (obj is RegisterGroupsInfo)
            {
                RegisterGroupsInfo rgInfo = obj as RegisterGroupsInfo;

                for (int outer = 0; outer < this.view.Length && retCode != false; outer++)
                {
                    for (int inner = 0; inner < this.view[outer].Length && retCode != false; inner++)
                    {
                        // A missing index in the other view or a different innermost length counts
                        // as a mismatch; e.g. lengths 3 and 240 give false without comparing any
                        // names.
                        if (outer < rgInfo.view.Length && inner < rgInfo.view[outer].Length
                            && this.view[outer][inner].Length == rgInfo.view[outer][inner].Length)
                        {
                            for (int i = 0; i < this.view[outer][inner].Length; i++)
                            {
                                // Any exception while comparing, such as a null slot, is caught
                                // and ignored, so that slot counts as matching.
                                try
                                {
                                    if (!this.view[outer][inner][i].Name.Equals(rgInfo.view[outer][inner][i].Name))
                                    {
                                        retCode = false;
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                        else
                        {
                            retCode = false;
                        }
                    }
                }
            }
            return retCode;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
