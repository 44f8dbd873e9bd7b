using System;
using System.Collections;
using System.ComponentModel;
using LANLETRA.HDT.Functions;
using System.Windows.Forms;
using System.IO;
using System.Drawing.Printing;

namespace LANLETRA.HDT.HDTLib
{
    /// <summary>
    /// Display state of a grid cell, separate from the data status in IHDTCell.DataState.
    /// </summary>
    public enum HDTGridState { NORMAL, NOT_APPLICABLE, READONLY }
    /// <summary>
    /// IHDTCell Singletone Component (Data, Name, State, GridState, ... etc.)
    /// </summary>
    public interface IHDTCell
    {
        /// <summary>
        /// Data is kept as text; the cell owner converts it.
        /// </summary>
        string Data { get; set; }
        string Name { get;}
        int RowIndex { get; set; }
        int ColIndex { get; set; }  
        /// <summary>
        /// Write-only, so a cell can be attached to a grid but cannot hand its grid back.
        /// </summary>
        HDTGridControl Grid { set;}
        LANLETRA.HDT.Functions.VALUE_STATUS DataState { get; set; }        
    }


    /// <summary>
    /// Specialized for slower changes - keep this interface, because
    /// implementing minimal functionality is required on specialized features and not on all features.
    /// </summary>
    public interface IPollDBReady
    {
        bool PollDBReady { get; set; }

    }

    // Supports copy paste operations on feature level. Also look at HDTCell for cell level copy-paste cell level control.
    public interface IHDTCopyPaste
    {
        void HDTCopy();
        void HDTPaste();

    }


    // IFeatureForEventsTrigger interface for Events:
    /// <summary>
    /// Extend the class to support events of artificial status transmission.
    /// </summary>
    public interface IFeatureForEventsTrigger
    {
        void DisableControls();
    }


    // storable and readable from file:

    /// <summary>
    /// inmplements a bridge between the features that have the capability to save/load their data.
    /// </summary>
    public interface ISaveToText
    {
        /// <summary>
        /// Identifies which feature wrote a text file, so it can be matched again when loading.
        /// </summary>
        string FeatureType { get; }
        void SaveToText(StreamWriter streamWriter);
    }
    /// <summary>
    /// Extends the bridge of ISaveToText with the capability to save in perl format.
    /// </summary>
    public interface ISaveToPerl
    {
         void SaveToPerlWriteAll(StreamWriter streamWriter);

    }

    /// <summary>
    /// Extension to allow floating docked windows to update their GUI after changing to floating window state.
    /// </summary>
    public interface IHDTDockStateChanged
    {
        void FloatStateChanged(bool isFloating);
    }

    /// <summary>
    /// Extends functionality of all model tabs in HDT
    /// This interface is installed in Thread Trace by default on form opening (tflib -> TFMainForm->InitializeForm(objectList))
    /// </summary>
    public interface IHDTInitialize
    {
        /// <summary>
        /// The object list is passed whole; each form picks out the entries it needs.
        /// </summary>
        void InitializeForm(System.Collections.ArrayList objects);
    }

    public interface IHDTApplication
    {

        /// <summary>
        /// Returns the created form; when show is false the caller is responsible for displaying
        /// it.
        /// </summary>
        System.Windows.Forms.Form CreateFeature(string featureName, bool show, ArrayList objects);
        System.Windows.Forms.Form CreateFeature(string featureName, bool show);
        ArrayList GetFeatures();
        bool PollDBReadyButtonChecked { set; get; }
    }

    /// <summary>
    /// Extends the form to allow saving it's form data - in Memory and Disk File, if changed, and offers to save with a different filename
    /// </summary>
    public interface IHDTSaveable
    {
        void LoadFormData();
        void SaveForm();
        void SaveFormAs();
        /// <summary>
        /// Lets menus enable Save only when the form's data allows it.
        /// </summary>
        bool SaveEnabled();
        bool SaveAsEnabled();
    }

    /// <summary>
    /// Marks the controller class of a feature; FrmMain creates every controller as one.
    /// </summary>
    public interface IHDTController
    {
    }

    public interface IHDTFeatureController
    {
        HDTFeatureController HDTFeatureController { get; }
    }

    public interface IHDTForm
    {
        FormDataObject FormData { get; set; }
    }

    public interface IHDTPrintable
    {
        PrintDocument GetPrintDocument();
    }
}
