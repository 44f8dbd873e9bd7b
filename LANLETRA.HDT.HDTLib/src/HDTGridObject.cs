/*
 * An abstract grid cell model that pairs displayed text and a view state with an optional
 * ITargetValue, copying the target's name and access right once at construction. Edits call
 * DataChanged, which passes this cell to each related object's FieldData and then raises
 * OnDataChanged. RefreshView redraws the cell only after a grid control has been assigned. The
 * static helpers walk an ArrayList of HDTGridObject[][][] arrays indexed by node, core and cell,
 * skipping null arrays. They read targets, write dirty or non-initial cells, copy values across
 * cores and nodes, and emit either Perl script lines or a plain text dump. Serialization keeps the
 * view text, state, name and access right, but not the target, grid position or related objects.
 */
using System;
using System.Runtime.Serialization;
using System.IO;
using System.Collections;
using Syncfusion.Windows.Forms.Grid;

using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.PCB;

namespace LANLETRA.HDT.HDTLib
{
    /// <summary>
    /// Class that implements IHDTCell and acts as Grid Control model
    /// </summary>
    [Serializable]
    public abstract class HDTGridObject : IHDTCell, ISerializable
    {
        //Class members
        private bool m_showStateInfo;
        //string displayed in device grid view
        protected string m_viewData;
        /// <summary>
        /// Null for cells without a backing value, and the members that use it check for null
        /// first.
        /// </summary>
        protected ITargetValue m_targetData;
        /// <summary>
        /// The DataState getter returns this only while m_showStateInfo is true.
        /// </summary>
        private VALUE_STATUS m_viewState;
        /// <summary>
        /// Copied from the target at construction, so a later change to the target's name does not
        /// reach the cell.
        /// </summary>
        protected string m_targetName;
        private ACCESS_RIGHT m_accessPriv;
        /// <summary>
        /// Cells notified through FieldData whenever this cell's data changes; not
        /// serialized-restored, so a deserialized object starts with an empty list.
        /// </summary>
        protected ArrayList m_relatedGridObjects;
        /// <summary>
        /// The row, column and grid control are not written by GetObjectData. After deserialization
        /// the grid control is null, so RefreshView does nothing until Grid is assigned.
        /// </summary>
        [NonSerialized]
        private int m_rowIndex;
        [NonSerialized]
        private int m_colIndex;
        [NonSerialized]
        private HDTGridControl m_gridControl;
        //Delegate to communicate changes in data with CellModel

        /// <summary>
        /// Delegate to signal the Data has changed
        /// </summary>
        public delegate void DataChangedDelegate(HDTGridObject gridObject, EventArgs e);
        /// <summary>
        /// The event's backing field is left out of serialization, so handlers must be attached
        /// again after the object is loaded.
        /// </summary>
        [field: NonSerialized]
        public event DataChangedDelegate OnDataChanged;

        public abstract string Data { get; set; }

        public ArrayList RelatedObjects
        {
            get
            {
                return m_relatedGridObjects;
            }
        }

        //constructor
        public HDTGridObject(ITargetValue targetData)
        {
            // New cells start with state info shown and an INITIAL state.
            m_showStateInfo = true;
            m_viewState = VALUE_STATUS.INITIAL;
            m_viewData = "";
            m_targetName = "";
            // With no target the cell has no name and ACCESS_RIGHT.INVALID.
            m_accessPriv = ACCESS_RIGHT.INVALID;
            m_targetData = targetData;
            if (m_targetData != null)
            {
                m_targetName = targetData.Name;
                // This copy can later be replaced through AccessPriv, independently of the target.
                m_accessPriv = targetData.AccessRight;
            }
            m_gridControl = null;
            m_relatedGridObjects = new ArrayList();
        }

        //public interface

        /// <summary>
        /// Property that represents the table cell's row index.
        /// </summary>
        public int RowIndex
        {
            get { return m_rowIndex; }
            set { this.m_rowIndex = value; }
        }

        /// <summary>
        /// Property that represents the table cell's column index.
        /// </summary>
        public int ColIndex
        {
            get { return m_colIndex; }
            set { this.m_colIndex = value; }
        }

        /// <summary>
        /// The property is write-only. Once it is set, RefreshView forwards to this grid's
        /// RefreshHDTGridObject.
        /// </summary>
        public HDTGridControl Grid
        {
            set { this.m_gridControl = value; }
        }

        public ITargetValue TargetData
        {
            get { return m_targetData; }
        }

        public virtual String Name
        {
            get { return m_targetName; }
        }

        public ACCESS_RIGHT AccessPriv
        {
            get { return m_accessPriv; }
            // HDTGridTextBoxObject.ChangeData checks this value, while its Data setter checks the
            // target's own AccessRight instead.
            set { m_accessPriv = value; }
        }

        internal Functions.REG_WARNING_CODE WarningCode
        {
            get
            {
                // A cell without a target reports ACCESS_OK.
                if (m_targetData != null)
                {
                    return m_targetData.WarningCode;
                }
                return Functions.REG_WARNING_CODE.ACCESS_OK;
            }
        }

        /// <summary>
        /// The property is write-only. Setting it to false makes DataState report Readonly for this
        /// cell.
        /// </summary>
        public bool ShowStateInfo
        {
            set { m_showStateInfo = value; }
        }

        //Other inherited function

        public virtual VALUE_STATUS DataState // do not make it abstract - will have too many impacts on inheritance
        {
            get
            {
                // While state info is hidden, the cell reports Readonly. WriteChanges, IsDirty and
                // IsInitial therefore do not count it as DIRTY or INITIAL.
                if (!m_showStateInfo) return VALUE_STATUS.Readonly;
                return m_viewState;
            }
            set { m_viewState = value; }
        }

        public void DataChanged()
        {
            // Related cells see this cell through FieldData before any OnDataChanged handler runs.
            foreach (HDTGridObject o in m_relatedGridObjects)
            {
                o.FieldData = this;
            }

            if (this.OnDataChanged != null)
            {
                OnDataChanged(this, new System.EventArgs());
            }
        }

        public void RefreshView()
        {
            //update value of cell in grid
            if (m_gridControl != null)
            {
                m_gridControl.RefreshHDTGridObject(this);
            }
        }

        public void ReloadData()
        {
            // Copies the target's current text, uppercased, and its state without reading the
            // target again, then notifies and redraws. In HDTGridMultiByteObject the state
            // assignment is only logged, because that class derives its state from its bytes.
            if (m_targetData != null)
            {
                m_viewData = m_targetData.StrValue.ToUpper();
                DataState = m_targetData.DataState;
                //view state also need to be changed
                DataChanged();
                this.RefreshView();
             }
        }

        /// <summary>
        /// Does nothing by default. Overrides receive the cell whose data changed.
        /// </summary>
        public virtual HDTGridObject FieldData
        {
            set { }
        }

        #region ISerializable Members

        /// <summary>
        /// This constructor is needed because of implementation of 
        /// ISerializable and will be reverted when deserializing.
        /// </summary>
        public HDTGridObject(SerializationInfo info, StreamingContext context)
        {
        
            // The target is not restored, so m_targetData stays null and target operations are
            // skipped. m_showStateInfo is not restored either and stays false, so DataState
            // reports Readonly.
            m_viewData = (string)info.GetValue("HDTGridObject_viewData", typeof(string));
            m_viewState = (VALUE_STATUS)info.GetValue("HDTGridObject_viewState", typeof(VALUE_STATUS));
            m_targetName = (string)info.GetValue("HDTGridObject_targetName", typeof(string));
            m_accessPriv = (ACCESS_RIGHT)info.GetValue("HDTGridObject_accessPriv", typeof(ACCESS_RIGHT));
            m_relatedGridObjects = new ArrayList();
        }
        /// <summary>
        /// Sets the info that gets serialized when a Grid is
        /// persisted.
        /// </summary>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // These keys must match the ones read by the deserialization constructor.
            info.AddValue("HDTGridObject_viewData", m_viewData);
            info.AddValue("HDTGridObject_viewState", m_viewState);
            info.AddValue("HDTGridObject_targetName", m_targetName);
            info.AddValue("HDTGridObject_accessPriv", m_accessPriv);
        }
        #endregion

        /// <summary>Read data from a single node/core</summary>
        public static void Read(ArrayList arraysOfGridObjects, int node, int core)
        {
            // Each HDTGridTextBoxObject at [node][core] reads its target. Other cells and null
            // entries fail the type test and are skipped.
            foreach (HDTGridObject[][][] currentGridObjects in arraysOfGridObjects)
            {
                if (currentGridObjects != null)
                {
                    foreach (Object o in currentGridObjects[node][core])
                    {
                        if (o is HDTGridTextBoxObject)
                        {
                            ((HDTGridTextBoxObject)o).ReadTarget();
                        }
                    }
                }
            }
        }

        /// <summary>Write changed data from a single node/core</summary>
        public static void WriteChanges(ArrayList arraysOfGridObjects, int node, int core)
        {
            // Only cells whose DataState is DIRTY are written, and WriteReadTarget reads each of
            // them back.
            foreach (HDTGridObject[][][] currentGridObjects in arraysOfGridObjects)
            {
                if (currentGridObjects != null)
                {
                    foreach (Object o in currentGridObjects[node][core])
                    {
                        if (o is HDTGridTextBoxObject)
                        {
                            if (((HDTGridTextBoxObject)o).DataState == VALUE_STATUS.DIRTY)
                            {
                                ((HDTGridTextBoxObject)o).WriteReadTarget();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>Writes all data from one node/core</summary>
        public static void WriteAll(ArrayList arraysOfGridObjects, int node, int core)
        {
            // Every text-box cell that is not INITIAL is written, which means WRITTEN and Readonly
            // cells are written again too.
            foreach (HDTGridObject[][][] currentGridObjects in arraysOfGridObjects)
            {
                if (currentGridObjects != null)
                {
                    foreach (HDTGridObject o in currentGridObjects[node][core])
                    {
                        if (o is HDTGridTextBoxObject)
                        {
                            if (((HDTGridTextBoxObject)o).DataState != VALUE_STATUS.INITIAL)
                            {
                                ((HDTGridTextBoxObject)o).WriteReadTarget();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>Takes the changed values in this node/core and writes it to all the cores in the same node</summary>
        public static void WriteChangesToAllCores(ArrayList arraysOfGridObjects, int node, int core)
        {
            // Platform.Current[node].Count sets how many cores are visited. On every other core,
            // cell g takes the Data of the source core's cell g when that source cell is DIRTY,
            // and is then written and read back. The copy goes through the Data setter, which
            // marks the destination DIRTY unless its target is read-only. Cells are matched by
            // position g alone. The source core itself is written last, by WriteChanges.
            for (int nodecore = 0; nodecore < Platform.Current[node].Count; nodecore++)
            {
                if (nodecore != core)
                {
                    foreach (HDTGridObject[][][] currentGridObjects in arraysOfGridObjects)
                    {
                        if (currentGridObjects != null)
                        {
                            for (int g = 0; g < currentGridObjects[node][nodecore].Length; g++)
                            {
                                if (currentGridObjects[node][nodecore][g] is HDTGridTextBoxObject)
                                {
                                    // The state checked here is the source cell's state at the
                                    // same index, not the destination's.
                                    if (((HDTGridTextBoxObject)currentGridObjects[node][core][g]).DataState == VALUE_STATUS.DIRTY)
                                    {
                                        ((HDTGridTextBoxObject)currentGridObjects[node][nodecore][g]).Data = ((HDTGridTextBoxObject)currentGridObjects[node][core][g]).Data;
                                        ((HDTGridTextBoxObject)currentGridObjects[node][nodecore][g]).WriteReadTarget();
                                    }
                                }
                            }
                        }
                    }
                }
            }

            //write changes to the sorce core.
            WriteChanges(arraysOfGridObjects, node, core);
        }//end write changes to all cores

        /// <summary>Takes all the values in this node/core and writes it to all the cores in the same node</summary>
        public static void WriteToAllCores(ArrayList arraysOfGridObjects, int node, int core)
        {
            // Same walk as WriteChangesToAllCores, but every source cell that is not INITIAL is
            // copied, not only the DIRTY ones. The source core is written last, by WriteAll.
            for (int nodecore = 0; nodecore < Platform.Current[node].Count; nodecore++)
            {
                if (nodecore != core)
                {
                    foreach (HDTGridObject[][][] currentGridObjects in arraysOfGridObjects)
                    {
                        if (currentGridObjects != null)
                        {
                            for (int g = 0; g < currentGridObjects[node][nodecore].Length; g++)
                            {
                                if (currentGridObjects[node][nodecore][g] is HDTGridTextBoxObject)
                                {
                                    if (((HDTGridTextBoxObject)currentGridObjects[node][core][g]).DataState != VALUE_STATUS.INITIAL)
                                    {
                                        ((HDTGridTextBoxObject)currentGridObjects[node][nodecore][g]).Data = ((HDTGridTextBoxObject)currentGridObjects[node][core][g]).Data;
                                        ((HDTGridTextBoxObject)currentGridObjects[node][nodecore][g]).WriteReadTarget();
                                    }
                                }
                            }
                        }
                    }
                }
            }

            //write changes to the source core's GridObject
            WriteAll(arraysOfGridObjects, node, core);
        }//end write to all cores

        /// <summary>Takes the changed values in this node/core and writes it to all the to node/cores under the same package</summary>
        public static void WriteChangesToAllNodesCores(ArrayList arraysOfGridObjects, int node, int core)
        {
            // Every node/core pair in Platform.Current except the source one receives the source's
            // DIRTY values. The source is written last, by WriteChanges.
            for (int WritenodeIndex = 0; WritenodeIndex < Platform.Current.Count; WritenodeIndex++)
            {
                for (int WritecoreIndex = 0; WritecoreIndex < Platform.Current[WritenodeIndex].Count; WritecoreIndex++)
                {
                    if (WritenodeIndex != node || WritecoreIndex != core)
                    {
                        foreach (HDTGridObject[][][] currentGridObjects in arraysOfGridObjects)
                        {
                            if(currentGridObjects != null)
                            {
                                // When both cell arrays have the same length, cells are matched by
                                // index.
                                if (currentGridObjects[node][core].Length == currentGridObjects[WritenodeIndex][WritecoreIndex].Length)
                                {
                                    for (int g = 0; g < currentGridObjects[node][core].Length; g++)
                                    {
                                        if (currentGridObjects[WritenodeIndex][WritecoreIndex][g] is HDTGridTextBoxObject)
                                        {
                                            if (((HDTGridTextBoxObject)currentGridObjects[node][core][g]).DataState == VALUE_STATUS.DIRTY)
                                            {
                                                ((HDTGridTextBoxObject)currentGridObjects[WritenodeIndex][WritecoreIndex][g]).Data = ((HDTGridTextBoxObject)currentGridObjects[node][core][g]).Data;
                                                ((HDTGridTextBoxObject)currentGridObjects[WritenodeIndex][WritecoreIndex][g]).WriteReadTarget();
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // When the lengths differ, each source cell is compared with
                                    // every destination cell. The two are paired when both have
                                    // Register targets with the same ID. For example, a source
                                    // cell at index 3 and a destination cell at index 5 with equal
                                    // IDs are paired. Cells whose targets are not Register are
                                    // never copied in this branch.
                                    for (int g = 0; g < currentGridObjects[node][core].Length; g++)
                                    {
                                        for (int g2 = 0; g2 < currentGridObjects[WritenodeIndex][WritecoreIndex].Length; g2++)
                                        {
                                            if ((currentGridObjects[node][core][g].TargetData is Register)
                                                && (currentGridObjects[WritenodeIndex][WritecoreIndex][g2].TargetData is Register))
                                            {
                                                if ((((Register)currentGridObjects[node][core][g].TargetData).ID == ((Register)currentGridObjects[WritenodeIndex][WritecoreIndex][g2].TargetData).ID) &&
                                                    (((HDTGridTextBoxObject)currentGridObjects[node][core][g]).DataState == VALUE_STATUS.DIRTY))
                                                {
                                                    ((HDTGridTextBoxObject)currentGridObjects[WritenodeIndex][WritecoreIndex][g2]).Data = ((HDTGridTextBoxObject)currentGridObjects[node][core][g]).Data;
                                                    ((HDTGridTextBoxObject)currentGridObjects[WritenodeIndex][WritecoreIndex][g2]).WriteReadTarget();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            //write changes to the sorce core.
            WriteChanges(arraysOfGridObjects, node, core);
        }//end WriteChangesToAllNodesCores

        /// <summary>Takes all the values in this node/core and writes it to all the to node/cores under the same package</summary>
        public static void WriteToAllNodesCores(ArrayList arraysOfGridObjects, int node, int core)
        {
            for (int WritenodeIndex = 0; WritenodeIndex < Platform.Current.Count; WritenodeIndex++)
            {
                // The core count comes from the destination node; the bound check below keeps
                // the destination index inside the grid array.
                for (int WritecoreIndex = 0; WritecoreIndex < Platform.Current[WritenodeIndex].Count; WritecoreIndex++)
                {
                    if (WritenodeIndex != node || WritecoreIndex != core)
                    {
                        foreach (HDTGridObject[][][] currentGridObjects in arraysOfGridObjects)
                        {
                            if(currentGridObjects != null)
                            {
                                // A null source array is skipped instead of indexed. So is a
                                // destination node with fewer core slots than Platform.Current
                                // reports.
                                if (currentGridObjects[node][core] != null && WritecoreIndex < currentGridObjects[WritenodeIndex].Length) {
                                    if (currentGridObjects[node][core].Length == currentGridObjects[WritenodeIndex][WritecoreIndex].Length)
                                    {
                                        for (int g = 0; g < currentGridObjects[node][core].Length; g++)
                                        {
                                            if (currentGridObjects[WritenodeIndex][WritecoreIndex][g] is HDTGridTextBoxObject)
                                            {
                                                // Any source cell that is not INITIAL is copied,
                                                // matching what WriteAll later writes on the source
                                                // core.
                                                if (((HDTGridTextBoxObject)currentGridObjects[node][core][g]).DataState != VALUE_STATUS.INITIAL)
                                                {
                                                    ((HDTGridTextBoxObject)currentGridObjects[WritenodeIndex][WritecoreIndex][g]).Data = ((HDTGridTextBoxObject)currentGridObjects[node][core][g]).Data;
                                                    ((HDTGridTextBoxObject)currentGridObjects[WritenodeIndex][WritecoreIndex][g]).WriteReadTarget();
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        for (int g = 0; g < currentGridObjects[node][core].Length; g++)
                                        {
                                            for (int g2 = 0; g2 < currentGridObjects[WritenodeIndex][WritecoreIndex].Length; g2++)
                                            {
                                                if ((currentGridObjects[node][core][g].TargetData is Register)
                                                    && (currentGridObjects[WritenodeIndex][WritecoreIndex][g2].TargetData is Register))
                                                {
                                                    // Pairs cells by Register ID, as in
                                                    // WriteChangesToAllNodesCores, but copies any source
                                                    // cell that is not INITIAL.
                                                    if ((((Register)currentGridObjects[node][core][g].TargetData).ID == ((Register)currentGridObjects[WritenodeIndex][WritecoreIndex][g2].TargetData).ID) &&
                                                        (((HDTGridTextBoxObject)currentGridObjects[node][core][g]).DataState != VALUE_STATUS.INITIAL))
                                                    {
                                                        ((HDTGridTextBoxObject)currentGridObjects[WritenodeIndex][WritecoreIndex][g2]).Data = ((HDTGridTextBoxObject)currentGridObjects[node][core][g]).Data;
                                                        ((HDTGridTextBoxObject)currentGridObjects[WritenodeIndex][WritecoreIndex][g2]).WriteReadTarget();
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            //write changes to the source core's GridObject
            WriteAll(arraysOfGridObjects, node, core);
        }//end WriteToAllNodessCores

        /// <summary>
        /// Prints and reads the same node and core, and always emits the setcore line.
        /// </summary>
        public static void PerlCodeRead(ArrayList arraysOfGridObjects, int node, int core, StreamWriter sw)
        {
            PerlCodeRead(arraysOfGridObjects, node, core, node, core, sw, true);
        }

        /// <summary>
        /// node and core are the numbers printed into the script, while nodeIndex and coreIndex
        /// pick the grid slot, so one slot's cells can be emitted under other numbers. Passing
        /// setCore as false leaves out the setcore line. With node 1 and core 0, the header is
        /// "hdtPerl::setnode 1;" followed by "hdtPerl::setcore 0;".
        /// </summary>
        public static void PerlCodeRead(ArrayList arraysOfGridObjects, int node, int core, int nodeIndex, int coreIndex, StreamWriter sw, bool setCore)
        {
            string value;
            sw.WriteLine("hdtPerl::setnode " + node + ";");
            if (setCore)
                sw.WriteLine("hdtPerl::setcore " + core + ";");
            foreach (HDTGridObject[][][] currentGridObjects in arraysOfGridObjects)
            {
                if (currentGridObjects != null)
                {
                    foreach (HDTGridObject o in currentGridObjects[nodeIndex][coreIndex])
                    {
                        if (o is HDTGridTextBoxObject)
                        {
                            if (o.TargetData is Register)
                            {
                                value = ((Register)o.TargetData).GetPerlCodeRefresh();
                                // Each Register-backed text-box cell contributes its
                                // GetPerlCodeRefresh text followed by a blank line. Empty results
                                // are skipped.
                                if (value != "")
                                {
                                    sw.WriteLine(value);
                                    sw.WriteLine();
                                }
                            }

                        }
                    }
                }
            }

        }

        public static void PerlCodeWriteChanges(ArrayList arraysOfGridObjects, int node, int core, StreamWriter sw)
        {
            PerlCodeWriteChanges(arraysOfGridObjects, node, core, node, core, sw, true);
        }

        /// <summary>
        /// Works like PerlCodeRead, but only DIRTY cells contribute. The script text comes from
        /// GetPerlCodeWrite applied to the cell's displayed Data.
        /// </summary>
        public static void PerlCodeWriteChanges(ArrayList arraysOfGridObjects, int node, int core, int nodeIndex, int coreIndex, StreamWriter sw, bool setCore)
        {
            string value;
            sw.WriteLine("hdtPerl::setnode " + node + ";");
            if (setCore)
                sw.WriteLine("hdtPerl::setcore " + core + ";");
            foreach (HDTGridObject[][][] currentGridObjects in arraysOfGridObjects)
            {
                if (currentGridObjects != null)
                {
                    foreach (HDTGridObject o in currentGridObjects[nodeIndex][coreIndex])
                    {
                        if (o is HDTGridTextBoxObject)
                        {
                            if (o.DataState == VALUE_STATUS.DIRTY)
                            {
                                if (o.TargetData is Register)
                                {
                                    value = ((Register)o.TargetData).GetPerlCodeWrite(o.Data);
                                    if (value != "")
                                    {
                                        sw.WriteLine(value);
                                        sw.WriteLine();
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        public static void PerlCodeWriteAll(ArrayList arraysOfGridObjects, int node, int core, StreamWriter sw, bool setNodeCore)
        {
            PerlCodeWriteAll(arraysOfGridObjects, node, core, node, core, sw, setNodeCore, true);
        }

        /// <summary>
        /// Emits every Register-backed text-box cell, whatever its state. Passing setNodeCore as
        /// false drops both header lines, and setCore matters only when setNodeCore is true.
        /// </summary>
        public static void PerlCodeWriteAll(ArrayList arraysOfGridObjects, int node, int core, int nodeIndex, int coreIndex, StreamWriter sw, bool setNodeCore, bool setCore)
        {
            string value;
            if (setNodeCore)
            {
                sw.WriteLine("hdtPerl::setnode " + node + ";");
                if (setCore)
                    sw.WriteLine("hdtPerl::setcore " + core + ";");
            }

            foreach (HDTGridObject[][][] currentGridObjects in arraysOfGridObjects)
            {
                if (currentGridObjects != null)
                {
                    foreach (HDTGridObject o in currentGridObjects[nodeIndex][coreIndex])
                    {
                        if (o is HDTGridTextBoxObject)
                        {
                            if (o.TargetData is Register)
                            {
                                // Uses the displayed text rather than the target's value, so edits
                                // that have not yet been written to the target are included.
                                value = ((Register)o.TargetData).GetPerlCodeWrite(o.Data);
                                if (value != "")
                                {
                                    sw.WriteLine(value);
                                    sw.WriteLine();
                                }
                            }
                        }
                    }
                }
            }
        }

        public static void SaveToTextFile(ArrayList arraysOfGridObjects, int node, int core, StreamWriter sw, bool writeAddr)
        {

            // The header appears once per node and core, even when several arrays follow.
            // WriteLine adds a second line break after the explicit NewLine, leaving a blank line.
            sw.WriteLine("Node: " + node + ", Core: " + core + System.Environment.NewLine);
            foreach (HDTGridObject[][][] currentGridObjects in arraysOfGridObjects)
            {
                if (currentGridObjects != null)
                {

                    foreach (HDTGridObject o in currentGridObjects[node][core])
                    {
                        // Each non-null cell is written as its name, then its address (for
                        // text-box cells when writeAddr is true), then its Data, with double tabs
                        // between them. Two blank lines close each array.
                        if (o != null)
                        {
                            sw.Write(o.Name + "\t\t");
                            if (o is HDTGridTextBoxObject)
                            {
                                if (writeAddr)
                                {
                                    // Text-box cells with non-Register targets have an empty
                                    // address here, so only the tabs appear.
                                    sw.Write(((HDTGridTextBoxObject)o).Address + "\t\t");
                                }
                            }
                            sw.WriteLine(o.Data + "\t\t");
                        }
                    }
                    sw.WriteLine("");
                    sw.WriteLine("");
                }
            }
        }

        public static void SaveAllToTextFile(ArrayList arraysOfGridObjects, StreamWriter sw, bool writeAddr)
        {
            // Dumps every node and core of Platform.Current in order, with an extra blank line
            // after each one.
            for (int nodes = 0; nodes < Platform.Current.Count; nodes++)
            {
                for (int cores = 0; cores < Platform.Current[nodes].Count; cores++)
                {
                    SaveToTextFile(arraysOfGridObjects, nodes, cores, sw, writeAddr);
                    sw.WriteLine();
                }
            }
        }

        public static bool IsDirty(ArrayList arraysOfGridObjects, int node, int core)
        {
            // Stops at the first DIRTY text-box cell. For an HDTGridMultiByteObject the checked
            // state is the combined state of its bytes.
            foreach (HDTGridObject[][][] currentGridObjects in arraysOfGridObjects)
            {
                if (currentGridObjects != null)
                {
                    foreach (HDTGridObject o in currentGridObjects[node][core])
                    {
                        if (o is HDTGridTextBoxObject)
                        {
                            if (o.DataState == VALUE_STATUS.DIRTY)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        public static bool IsInitial(ArrayList arraysOfGridObjects, int node, int core)
        {
            // Returns true when any text-box cell is still INITIAL, not only when all of them are.
            foreach (HDTGridObject[][][] currentGridObjects in arraysOfGridObjects)
            {
                if (currentGridObjects != null)
                {
                    foreach (HDTGridObject o in currentGridObjects[node][core])
                    {
                        if (o is HDTGridTextBoxObject)
                        {
                            if (o.DataState == VALUE_STATUS.INITIAL)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }
    }//end class HDTGridObject
}
