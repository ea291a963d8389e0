/*
 * Shows a manager's saved channel setups on screen as a collection view that is built on first
 * use, with a selection property and a delete command. The constructor has the manager read setups
 * from file, so the view made on the first read of SavedChannelSetups sees the loaded list.
 * Deleting drops the cached view and raises a change notice, so bindings build it again from the
 * manager.
 */
using System;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Input;
using Seldelio.Common.Command;
using Seldelio.DctEthernetComms.Interfaces;

namespace AC30Scope.ViewModels {
    /// <summary> Saved Channel Setup View Models </summary>
    internal class SavedChannelSetupVM : INotifyPropertyChanged, IDisposable
    {
        RelayCommand deleteChannelSetupCommand;

        ISaveScopeDataManager saveScopeDataManager;
        ICollectionView savedChannelSetups = null;

        /// <summary> ICollectionView to Bind to ListView of Saved Scope Setups</summary>
        public ICollectionView SavedChannelSetups
        {
            get
            {
                // The view is built once and cached. DeleteChannelSetup clears the cache, so the
                // next read wraps the manager's current list.
                if (savedChannelSetups == null)
                {
                    savedChannelSetups = new CollectionViewSource { Source = saveScopeDataManager.SavedChannelSetups }.View;            
                }
                return savedChannelSetups;
            }
        }

        /// <summary> Selected Saved Scope Type</summary>
        public ISaveChannelSetup SelectedSavedChannelSetup
        {
            get { return saveScopeDataManager.SelectedSavedChannelSetup; }
            set
            {
                // The selection is stored in the manager, not in this class, so the getter reads
                // it back from there.
                saveScopeDataManager.SelectedSavedChannelSetup = value;
                OnPropertyChanged("SelectedSavedChannelSetup");
            }
        }

        public SavedChannelSetupVM(ISaveScopeDataManager saveScopeDataManager)
        {
            this.saveScopeDataManager = saveScopeDataManager;
            this.saveScopeDataManager.ReadChannelSetupFromFile();
        }

        // Delete Saved ChannelSetup
        public ICommand DeleteChannelSetupCommand
        {
            get
            {
                if (deleteChannelSetupCommand == null)
                {
                    // CanDeleteChannelSetup is always true, so the command is always enabled.
                    deleteChannelSetupCommand = new RelayCommand(() => DeleteChannelSetup(), () => CanDeleteChannelSetup);
                }
                return deleteChannelSetupCommand;
            }
        }

        /// <summary> Delete currently select saved scope setup </summary>
        public void DeleteChannelSetup()
        {
            saveScopeDataManager.DeleteSelectedChannelSetup();
            savedChannelSetups = null;
            // The cleared field is only rebuilt when the getter is read again, so without this
            // notice bindings would keep the old view.
            OnPropertyChanged(nameof(SavedChannelSetups));
        }

        public bool CanDeleteChannelSetup => true;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string info)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }

        #region IDisposable

        public void Dispose()
        {
        }

        #endregion
    }
}
