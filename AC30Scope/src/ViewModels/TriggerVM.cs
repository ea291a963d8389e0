/*
 * Exposes the drive scope's trigger and sampling settings for binding, and opens the
 * trigger-editing dialog. Every setting is read from and written to IDriveScope5 directly, with no
 * local copy. Setters raise change notices for each property derived from the one they change. The
 * Show… flags are computed from TriggerMode and decide which parts of the dialog appear. Most
 * getters return a fixed default when DriveScope is null.
 */
using AC30Scope.Views;
using Seldelio.Common.Command;
using Seldelio.DctEthernetComms.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace AC30Scope.ViewModels
{
    internal class TriggerVM : ViewModelBase

    {
        #region Properties and backing fields (sorted)

        RelayCommand editScopeTriggerCommand;
     
        /// <summary>
        /// True only in Auto mode, so the view can show its notice for that mode.
        /// </summary>
        public bool AutoModeNotSupportedMessage
        {
            get
            {
                return this.TriggerMode == TriggerModeEnum.Auto;
            }
        }

        public IDriveScope5 DriveScope { get; private set; }
        public List<SampleRate> SampleRatesInMs
        {
            get
            {
                // The list belongs to the scope and can change when TimeTick changes, which is why
                // the TimeTick setter re-raises this property.
                return DriveScope.SampleRatesInMs;
            }
        }


        public SampleRate SelectedSampleRate
        {
            get
            {
                return DriveScope.SelectedSampleRate;
            }

            set
            {
                DriveScope.SelectedSampleRate = value;
                this.OnPropertyChanged("SelectedSampleRate");
                // Changing the rate also changes the derived sampling number and millisecond text.
                this.OnPropertyChanged(nameof(SamplingNumber));
                this.OnPropertyChanged("SampleRateInMilliSeconds");
            }
        }

        public uint SamplingNumber
        {
            get
            {
                return this.DriveScope == null ? 1 : this.DriveScope.SamplingNumber;
            }
        }


        public string SampleRateInMilliSeconds
        {
            get
            {
                // "?" is shown when no scope is attached.
                return this.DriveScope == null ? "?" : this.DriveScope.SampleRateInMilliSeconds;
            }
        }


        public bool ShowTriggerSettings
        {
            get
            {
                // Edge is the only mode that shows the level, direction and source settings.
                return this.TriggerMode == TriggerModeEnum.Edge;
            }
        }

        public bool ShowTimeTickSettings
        {
            get
            {
                // Every mode listed here shows the time-tick choice. Any other mode, including the
                // Roll default used when there is no scope, hides it.
                switch (this.TriggerMode)
                {
                    case TriggerModeEnum.Edge:
                    case TriggerModeEnum.Normal:
                    case TriggerModeEnum.Single:
                    case TriggerModeEnum.Auto:
                        return true;
                    default:
                        return false;
                }
            }
        }
        public bool ShowOffset
        {
            get
            {
                // Same as the time-tick check except that Auto is left out, so Auto shows no
                // offset.
                switch (this.TriggerMode)
                {
                    case TriggerModeEnum.Edge:
                    case TriggerModeEnum.Normal:
                    case TriggerModeEnum.Single:
                        return true;
                    default:
                        return false;
                }
            }
        }

        public decimal StackFrequencykHz
        {
            get { return this.DriveScope.StackFrequencykHz; }
        }

        public TimeTickEnum TimeTick
        {
            get { return this.DriveScope == null ? TimeTickEnum.Stack : this.DriveScope.TimeTick; }
            set
            {
                this.DriveScope.TimeTick = value;
                this.OnPropertyChanged("TimeTick");
                this.OnPropertyChanged("SampleRateInMilliSeconds");

                // The rate list and selection are announced again about 100 ms later, on top of
                // the immediate notice below. Bindings therefore read them once more after the
                // scope has applied the new time tick.
                Task.Delay(100).ContinueWith(_ =>
                {
                    this.OnPropertyChanged(nameof(this.SampleRatesInMs));
                    this.OnPropertyChanged(nameof(SelectedSampleRate));
                });

                this.OnPropertyChanged(nameof(SelectedSampleRate));
                // WavTimeTick is derived from TimeTick, so it must be refreshed here.
                this.OnPropertyChanged(nameof(WavTimeTick));
            }
        }

        public TriggerDirectionEnum TriggerDirection
        {
            get { return this.DriveScope == null ? TriggerDirectionEnum.Rising : this.DriveScope.TriggerDirection; }
            set
            {
                this.DriveScope.TriggerDirection = value;
                this.OnPropertyChanged("TriggerDirection");
            }
        }

        public float TriggerLevel
        {
            get { return this.DriveScope == null ? 0.0f : this.DriveScope.TriggerLevel; }
            set
            {
                this.DriveScope.TriggerLevel = value;
                this.OnPropertyChanged("TriggerLevel");
            }
        }

        public uint TriggerOffset
        {
            get { return this.DriveScope == null ? 0 : this.DriveScope.TriggerOffset; }
            set
            {
                this.DriveScope.TriggerOffset = value;
                this.OnPropertyChanged("TriggerOffset");
            }
        }

        public TriggerModeEnum TriggerMode
        {
            get { return this.DriveScope == null ? TriggerModeEnum.Roll : this.DriveScope.TriggerMode; }
            set
            {
                this.DriveScope.TriggerMode = value;

                // Switching mode changes which settings are visible and the sample-rate text, so
                // every dependent property is announced.
                this.OnPropertyChanged(nameof(SampleRateInMilliSeconds));
                this.OnPropertyChanged(nameof(ShowTriggerSettings));
                this.OnPropertyChanged(nameof(ShowOffset));
                this.OnPropertyChanged(nameof(ShowTimeTickSettings));
                this.OnPropertyChanged(nameof(AutoModeNotSupportedMessage));
                this.OnPropertyChanged(nameof(TimeTick));
                this.OnPropertyChanged(nameof(this.TriggerMode));
            }
        }

        public uint TriggerSource
        {
            get { return this.DriveScope == null ? 1 : this.DriveScope.TriggerSource; }
            set
            {
                this.DriveScope.TriggerSource = value;
                this.OnPropertyChanged("TriggerSource");
            }
        }

        public List<uint> TriggerSourceNumbers
        {
            // Returns null rather than an empty list when no scope is attached.
            get { return this.DriveScope == null ? null : this.DriveScope.TriggerSourceNumbers; }
        }


        public bool UseFastSampleRate
        {
            get
            {
                return this.DriveScope.UseFastSampleRate;
            }
            set
            {
                this.DriveScope.UseFastSampleRate = value;
                this.OnPropertyChanged(nameof(this.UseFastSampleRate));
                this.OnPropertyChanged(nameof(SampleRateInMilliSeconds));
            }
        }

        public bool WavTimeTick
        {
            get
            {
                // True only when the Wav time tick is selected.
                return this.TimeTick == TimeTickEnum.Wav;
            }
        }


        #endregion
        #region Constructors

        public TriggerVM(IDriveScope5 driveScope)

        {
            DriveScope = driveScope;
        }
        #endregion
        #region ICommands (sorted)
        public ICommand EditScopeTriggerCommand
        {
            get
            {
                if (editScopeTriggerCommand == null)
                {
                    // The command is created on first access. Its CanExecute follows the scope's
                    // capturing state, so the dialog cannot be opened during a capture.
                    editScopeTriggerCommand = new RelayCommand(() => this.EditScopeTrigger(), () => this.CanEditScopeTrigger);
                }
                return editScopeTriggerCommand;
            }
        }
        public void EditScopeTrigger()
        {
            EditTriggerCW content = new EditTriggerCW();

            content.DataContext = this;
            content.Owner = Application.Current.MainWindow;
            content.ShowDialog();
            // After the modal dialog closes, whatever its result, these derived properties are
            // announced again so the main view picks up any mode change made in the dialog.
            this.OnPropertyChanged(nameof(this.TriggerMode));
            this.OnPropertyChanged(nameof(ShowTriggerSettings));
            this.OnPropertyChanged(nameof(ShowOffset));
            this.OnPropertyChanged(nameof(AutoModeNotSupportedMessage));
            this.OnPropertyChanged(nameof(SampleRateInMilliSeconds));
        }
        
        public bool CanEditScopeTrigger
        {
            get
            {
                return !this.DriveScope.ScopeCapturing;
            }
        }
        #endregion
        #region Methods (event handlers sorted first, then public/private)
        
        public void Dispose()
        {

        }
        
        #endregion
    }
}
