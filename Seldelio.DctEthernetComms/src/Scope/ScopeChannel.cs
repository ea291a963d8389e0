using System;
using System.Windows.Media;
using Seldelio.DctEthernetComms.Interfaces;

namespace Seldelio.DctEthernetComms.Scope
{
    /// <summary>
    /// One scope channel: the drive parameter it shows and how it is drawn. Saved to file with
    /// XmlSerializer through its public read/write properties, so ChannelNo and the event are not
    /// stored. Setting any of the fields that UpdateChannel sets raises ChannelChanged.
    /// </summary>
    public class ScopeChannel : IScopeChannel3
    {
        private uint parameterTag;
        private string name;
        private Color color;
        private string units;
        private bool autoScale = true;
        private double max;
        private double min;
        private string parameterType;
        private uint lineWidth = 1;

        public event EventHandler ChannelChanged;

        /// <summary>
        /// Position of the channel in its scope, counted from 0.
        /// </summary>
        public uint Index { get; set; }

        /// <summary>
        /// Channel number as the drive counts it, from 1: Index + 1.
        /// </summary>
        public uint ChannelNo => Index + 1;

        public string ParentDriveName { get; set; }

        public uint ParameterTag
        {
            get => parameterTag;
            set { parameterTag = value; OnChannelChanged(); }
        }

        public string Name
        {
            get => name;
            set { name = value; OnChannelChanged(); }
        }

        public Color Color
        {
            get => color;
            set { color = value; OnChannelChanged(); }
        }

        public string Units
        {
            get => units;
            set { units = value; OnChannelChanged(); }
        }

        public bool AutoScale
        {
            get => autoScale;
            set { autoScale = value; OnChannelChanged(); }
        }

        public double Max
        {
            get => max;
            set { max = value; OnChannelChanged(); }
        }

        public double Min
        {
            get => min;
            set { min = value; OnChannelChanged(); }
        }

        public string ParameterType
        {
            get => parameterType;
            set { parameterType = value; OnChannelChanged(); }
        }

        public uint LineWidth
        {
            get => lineWidth;
            set { lineWidth = value; OnChannelChanged(); }
        }

        /// <summary>
        /// Sets every field and raises ChannelChanged once.
        /// </summary>
        public void UpdateChannel(uint parameterTag, string name, string units,
            Color color, bool autoScale, double max, double min,
            string parameterType, uint lineWidth)
        {
            this.parameterTag = parameterTag;
            this.name = name;
            this.units = units;
            this.color = color;
            this.autoScale = autoScale;
            this.max = max;
            this.min = min;
            this.parameterType = parameterType;
            this.lineWidth = lineWidth;
            OnChannelChanged();
        }

        private void OnChannelChanged()
        {
            ChannelChanged?.Invoke(this, new EventArgs());
        }
    }
}
