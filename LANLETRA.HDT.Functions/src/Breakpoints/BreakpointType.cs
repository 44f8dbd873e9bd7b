/*
 * Base for every stop cause: a status field name plus display text. BPStatus only inspects a
 * register that has already been read, so callers must read the target first, as
 * BreakpointList.BPStatus does. A field value of 2 or more counts as not set.
 */
namespace LANLETRA.HDT.Functions.Breakpoints
{
	/// <summary>
	/// Summary description for BreakpointType.
	/// </summary>
	public abstract class BreakpointType
	{
        string m_statusName;
        protected string m_description;

        public BreakpointType(string statusName, string description)
        {
            m_statusName = statusName;
            m_description = description;
        }

        public virtual string Name
        {
            get
            {
                return m_statusName;
            }
        }

        public bool BPStatus(Registers.Register statusRegister)
        {
            bool bBPStatus = false;

            if( statusRegister.GetFieldValue(m_statusName) == 1 )
            {
                bBPStatus = true;
            }

            return bBPStatus;

        }

        public string Description
        {
            get
            {
                return m_description;
            }
        }
	}
}
