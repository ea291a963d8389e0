/*
 * Coordinates scopes for several drives at once. Scopes maps a string key to each IDriveScope1,
 * alongside one shared channel collection, a capture state, a PTP lock flag, start and stop, and
 * capture events. Later numbered versions add saving and reading scope data files, saving from raw
 * x/y value lists, and writing a special-variables file.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Seldelio.DctEthernetComms.Interfaces
{
    public interface IMultiDriveScope
    {
        event EventHandler DataCaptured;
        event EventHandler ScopeCaptureStopped;
        event EventHandler ScopeChannelsChanged;

        Dictionary<string, IDriveScope1> Scopes { get; }        
        ObservableCollection<IScopeChannel> ChannelCollection { get; }       
        bool IsPTPLocked { get; }
        bool ScopeCapturing { get; }

        IDriveScope1 AddScope(ISimpleDriveInfo1 drive);
        void RemoveScope(IDriveScope1 driveScope);
        /// <summary>
        /// RemoveScope accepts either the scope object itself or the drive it was added for.
        /// </summary>
        void RemoveScope(ISimpleDriveInfo1 drive);
        void StartCapture();
        void StopCapture();
    }

    public interface IMultiDriveScope1 : IMultiDriveScope
    {        
        void SaveScopeDataToFile();
                
        IEnumerable<IEnumerable<IChartDataObject>> ReadScopeDataFromFile(out string scopeDataFileName);
    }

    public interface IMultiDriveScope2 : IMultiDriveScope1
    {
        void SaveScopeDataToFile(IEnumerable<System.Collections.IList> xValues, IEnumerable<System.Collections.IList> yValues);       
    }

    public interface IMultiDriveScope3 : IMultiDriveScope2
    {
        void CreateSpecialScopeVariablesFile();        
    }
}
