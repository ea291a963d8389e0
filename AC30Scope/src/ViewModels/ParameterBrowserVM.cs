/*
 * Lets a view pick one entry from a dictionary of parameter tags to names given at construction.
 * The bound list sets SelectedParameter, which raises a change notice, and ParameterName and
 * ParameterTag read the name and tag out of that selection. Dispose does nothing.
 */
using System;
using System.Collections.Generic;

namespace AC30Scope.ViewModels
{
    internal class ParameterBrowserVM : System.ComponentModel.INotifyPropertyChanged, IDisposable
    {
        #region Properties, Variables

        /// <summary>
        /// The dictionary passed in is stored as is, not copied.
        /// </summary>
        public Dictionary<long, string> Parameters { get; set; }

        private object selectedParameter;
        public object SelectedParameter
        {
            get { return selectedParameter; }
            set 
            { 
                selectedParameter = value;

                OnPropertyChanged("SelectedParameter");
            }
        }

        /// <summary>
        /// Both unbox SelectedParameter as KeyValuePair&lt;long, string&gt;, so it must hold one of
        /// the Parameters entries; null or another type throws. Selecting {42, "Speed"} gives tag
        /// 42 and name "Speed".
        /// </summary>
        public string ParameterName { get { return ((KeyValuePair<long, string>)SelectedParameter).Value; } }
        public long ParameterTag { get { return ((KeyValuePair<long, string>)SelectedParameter).Key; } }


        #endregion Properties, Variables


        public ParameterBrowserVM(Dictionary<long, string> parameters)
        {
            this.Parameters = parameters;
        }

        #region INotifyPropertyChanged        

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(info));
            }
        }

        #endregion

        public void Dispose()
        {
        }
    }
}
