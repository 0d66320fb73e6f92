using MisaNor.Core.Models.Reports;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using System;

namespace MisaNor.Core.Wrapper.Reports
{
    /// <summary>
    /// The travel segment wrapper that stores the additional information
    /// of the <see cref="TravelSegment"/> model.
    /// </summary>
    public class TravelSegmentWrapper : MvxNotifyPropertyChanged
    {
        // the name of the segment
        private string _name;

        // the travel segment
        private TravelSegment _segment;

        private bool _isError;

        private bool _isEditable;

        /// <summary>
        /// Gets or sets the travel segment name.
        /// </summary>
        public string Name
        {
            get => _name;
            set
            {
                // Both headers embed the name, so they are raised with it.
                _name = value;

                // raise the property-changed events
                RaisePropertyChanged(() => Name);
                RaisePropertyChanged(() => StartHeader);
                RaisePropertyChanged(() => EndHeader);
            }
        }

        /// <summary>
        /// Gets or sets the travel segment.
        /// </summary>
        public TravelSegment Segment
        {
            get => _segment;
            set
            {
                _segment = value;

                // raise the property changed event
                RaisePropertyChanged(() => Segment);
            }
        }

        /// <summary>
        /// Gets the start header of the travel segment.
        /// </summary>
        public string StartHeader => $"Startzeit: {Name}";

        /// <summary>
        /// Gets the end header of the travel segment.
        /// </summary>
        public string EndHeader => $"Endzeit: {Name}";
 
        /// <summary>
        /// A segment is in error when flagged so, or when its start is not before its end, so equal
        /// times count as an error. Reading this needs Segment to be set.
        /// </summary>
        public bool IsError
        {
            get => _isError || Segment.Start.CompareTo(Segment.End) >= 0;
            set
            {
                _isError = value; RaisePropertyChanged(() => IsError);
            }
        }

        public bool IsEditable
        {
            get => _isEditable;
            set
            {
                _isEditable = value;
                RaisePropertyChanged(() => IsEditable);
            }
        }

        /// <summary>
        /// Gets or sets the time difference between <see cref="Segment"/> start and end.
        /// </summary>
        public TimeSpan TimeInHours => IsError ? TimeSpan.Zero : Segment.End - Segment.Start;

        /// <summary>
        /// Initializes the new instance of the <see cref="TravelSegmentWrapper"/>-class.
        /// </summary>
        /// <param name="segment">The <see cref="TravelSegment"/> with details.</param>
        public TravelSegmentWrapper(TravelSegment segment)
        {
            // Segment must be non-null, because IsError and TimeInHours read its start and end.
            Segment = segment;
        }
    }
}
