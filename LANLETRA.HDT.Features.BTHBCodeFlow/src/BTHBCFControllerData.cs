/*
 * Holds three ArrayList collections on top of the ControllerData state and carries them through
 * .NET serialization. GetObjectData stores each list under a key matching its field name, and the
 * serialization constructor reads them back by the same keys, so both must change together.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;

using LANLETRA.HDT.HDTLib;

/***********************************************************************
 * 
 *  Project: BTHBCodeFlow feature 
 * 
 *  FILE:    BTHBCFControllerData.cs
 * 
 *  SUMMARY: Controller class for BTHBCodeFlow feature Serializable
 * 
 ************************************************************************/ 

namespace LANLETRA.HDT.Features.BTHBCodeFlow
{
    [Serializable]
    public class BTHBCFControllerData : ControllerData
    {
        public ArrayList m_bthbEntriesList = null;
        public ArrayList m_memObjsList = null;
        public ArrayList m_instrsList = null;

        public BTHBCFControllerData() : base() 
        {
        }
            
        /// <summary>
        /// Runs on deserialization after the base constructor restores inherited state. A stored
        /// value that is not an ArrayList becomes null through the as cast.
        /// </summary>
        public BTHBCFControllerData(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            this.m_bthbEntriesList = info.GetValue("m_bthbEntriesList", typeof(ArrayList)) as ArrayList;
            this.m_memObjsList     = info.GetValue("m_memObjsList", typeof(ArrayList)) as ArrayList;
            this.m_instrsList      = info.GetValue("m_instrsList", typeof(ArrayList)) as ArrayList;
        }

        public override void  GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("m_bthbEntriesList", this.m_bthbEntriesList);
            info.AddValue("m_memObjsList", this.m_memObjsList);
            info.AddValue("m_instrsList", this.m_instrsList);
        
	    }

        public override bool Equals(ControllerData cData)
        {
            bool result = false;

			// Only the runtime type and base.Equals decide the result; the three lists are not
			// compared.
			if (cData as BTHBCFControllerData != null && base.Equals(cData))
			{
				result = true;
			}

            return result;
        }
    }
}
