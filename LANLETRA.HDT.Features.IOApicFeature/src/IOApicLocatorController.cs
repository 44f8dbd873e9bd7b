/*
 * Scans buses on one node for IO APIC devices through IOApicDeviceFactory, collects what it finds
 * and passes each device to IOApicEvent subscribers. GetIOApicDeviceList resets the scan state and
 * both lists, clears a platform register on core 0 of the node and calls GetLegacyIOApic. It then
 * scans either one bus per SmartProgressController step through SearchDevice, or in a plain loop.
 * The factory reports each device back through DeviceFoundEvent. The ControllerData property wraps
 * the device list for saving, and on restore it replays each device to subscribers.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.HDTLib.SmartProgressBar;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions.IOApicDevices;


namespace LANLETRA.HDT.Features.IOApicFeature 
{
    /// <summary>
    /// Handlers get each device both when a scan finds it and when restored ControllerData is
    /// replayed.
    /// </summary>
    public delegate void IOApicUIEventHandler(IOApicDevice device);

    public class IOApicLocatorController : IHDTController
    {
        /// <summary>
        /// Highest bus number; the plain loop is inclusive, so it visits buses 0 through 255.
        /// </summary>
        const int BusToScan = 0xFF;
        /// <summary>
        /// Progress units per bus, which makes the bar length 255 * 32 = 8160.
        /// </summary>
        const int WorkIncrement = 32;

        private IOApicDeviceFactory m_ioApicDeviceFactory = null;
        /// <summary>
        /// Next bus for SearchDevice; each progress step scans this bus and then advances it.
        /// </summary>
        private int m_busNumber = 0;
        private int m_nodeNumber = 0;
        private int m_core = 0;
        private ArrayList m_ioApicDeviceList = null;

        private IOApicUIEventHandler m_ioApicDeviceEvent = null;
        /// <summary>
        /// Selects the progress-bar scan path in GetIOApicDeviceList; it can only be set and
        /// defaults to false.
        /// </summary>
        private bool m_useSPB = false;

        #region Event Handlers

        public event IOApicUIEventHandler IOApicEvent
        {
            add { m_ioApicDeviceEvent += value; }
            remove { m_ioApicDeviceEvent -= value; }
        }

        public bool UseSPB
        {
            set { m_useSPB = value; }
        }

        public ArrayList DeviceList
        {
            get { return m_ioApicDeviceList; }
        }
        #endregion
        #region Public Methods

        public IOApicLocatorController ( )
        {
            m_ioApicDeviceFactory = new IOApicDeviceFactory ( );
            m_ioApicDeviceList = new ArrayList ( );
            // Every device the factory reports reaches this controller's list and handlers through
            // this subscription.
            m_ioApicDeviceFactory.DeviceFoundEvent += new
                DeviceFoundEventHandler(this.DeviceFoundEvent);
        }
        public ArrayList GetIOApicDeviceList ( int nodeNumber )
        {
            m_busNumber = 0;
            // IOApicDeviceList is reached through the factory type, and clearing it drops devices
            // left from any earlier scan.
            IOApicDeviceFactory.IOApicDeviceList.Clear ( );
            m_ioApicDeviceList.Clear ( );
            m_nodeNumber = nodeNumber;
            m_core = 0;
            // Runs before any device lookup and reads m_nodeNumber and m_core, so both must be
            // assigned first.
            WritePTRegister ( );
            m_ioApicDeviceFactory.GetLegacyIOApic ( );
            int progressBarLength = BusToScan * WorkIncrement;

            if ( m_useSPB )
            {
                // Each work step calls SearchDevice once; 8160 / 32 gives 255 steps.
                SmartProgressController spc = 
                    new SmartProgressController(progressBarLength, WorkIncrement,
                    new WorkDelegate(this.SearchDevice), null);
                spc.ProgressTitle = "Finding IO APIC Devices";
                spc.StartProgress ( );
            }
            else
            {
                for ( int ctr = 0; ctr <= BusToScan; ctr++ )
                {
                    // The list reference is replaced by the factory's return value on every bus,
                    // so after bus 255 it holds whatever the factory returned last.
                    m_ioApicDeviceList = 
                        m_ioApicDeviceFactory.GetIOApicDevices ( m_nodeNumber,
                        ctr );
                }
            }
            return m_ioApicDeviceList;
        }

        #endregion

        #region Private Methods

        private void SearchDevice ( ProgressEventArgs e )
        {
            try
            {
                // A cancelled run ends the work with no further scanning; otherwise each call
                // scans exactly one bus.
                if ( e.WorkIsCancelled )
                {
                    e.WorkIsDone = true;
                }
                else
                {
                    m_ioApicDeviceFactory.GetIOApicDevices ( m_nodeNumber,
                        m_busNumber );
                    m_busNumber++;
                } 
            }
            catch ( Exception exc )
            {
                // An exception ends the whole progress run instead of moving on to the next bus,
                // and only its message is logged.
                e.WorkIsDone = true;
                Logger.log.Error ( exc.Message.ToString() );
            }
        }

        private void WritePTRegister ( )
        {
            Platform platform = Platform.Current;
            Register ptReg = platform[m_nodeNumber, m_core]
                .RegisterArray.RegByID ( "2000000001C" );

            // The register is read first so that it is written only when nonzero; a zero value is
            // left untouched.
            ptReg.ReadTarget ( );
            if ( ptReg.Value != 0ul )
            {
                ptReg.Value = 0ul;
                ptReg.WriteTarget ( );
            }
        }

        private void DeviceFoundEvent ( IOApicDevice device )
        {
            // A device is added to the list only when at least one handler is subscribed; with no
            // subscribers it is dropped.
            if ( m_ioApicDeviceEvent != null )
            {
                m_ioApicDeviceList.Add ( device );
                m_ioApicDeviceEvent ( device );
            }
        }

        public void SaveAllToTextFile ( StreamWriter sw )
        {
            // Columns are separated by three tabs, and the base address is written as uppercase
            // hex with no prefix, so 4096 becomes 1000.
            string delimiter = "\t\t\t";

            sw.WriteLine ( "Device Name" + delimiter + "Base Address" );
            foreach ( IOApicDevice device in m_ioApicDeviceList )
            {
                sw.WriteLine ( device.DeviceName + delimiter +
                    device.BaseAddress.ToString("X") );
            }
        }

        public ControllerData ControllerData
        {
            get
            {
                // Wraps the live list rather than a copy, so a later scan that clears it also
                // empties this data.
                return new IOApicControllerData( m_ioApicDeviceList );
            }

            set
            {
                // Values of any other ControllerData type are ignored, and the current list is
                // kept.
                if( value is IOApicControllerData )
                {
                    IOApicControllerData cData = value as IOApicControllerData;

                    // The restored list is adopted as it is, even when null.
                    m_ioApicDeviceList = cData.DeviceList;
                    
                    if( m_ioApicDeviceList != null && 
                        m_ioApicDeviceList.Count > 0 )
                    {
                        // Restored devices are replayed to subscribers one by one, and nothing is
                        // replayed when no handler is attached.
                        foreach ( IOApicDevice device in m_ioApicDeviceList )
                        {
                            if ( m_ioApicDeviceEvent != null )
                            {
                                m_ioApicDeviceEvent( device );
                            }
                        }
                    }
                }
            }
        }

        #endregion
    }
}
