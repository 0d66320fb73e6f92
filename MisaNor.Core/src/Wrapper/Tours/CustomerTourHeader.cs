/*
 * Represents a collapsible group header in a tour list. It holds a title and a current-tour flag,
 * starts open, and raises a change notification whenever IsOpen is set.
 */
using System.Linq.Expressions;

namespace MisaNor.Core.Wrapper.Tours
{
    public class CustomerTourHeader : CustomerTourTemplate, ICloseable
    {
        private bool _isOpen;
        
        public string Title { get; set; }

        public bool IsOpen
        {
            get => _isOpen;
            set
            {
                _isOpen = value;
                RaisePropertyChanged(() => IsOpen);
            }
        }

        public bool ShowPrineroRed { get; set; }
        public bool IsCurrentTour { get; set; }

        public CustomerTourHeader(string title, bool isCurrentTour)
        {
            Title = title;
            IsOpen = true;
            IsCurrentTour = isCurrentTour;
            ShowPrineroRed = true;
        }

		
        /// <summary>
        /// Always true, and the setter discards writes, so a header stays listed even while its own
        /// group is collapsed.
        /// </summary>
        public override bool IsVisible
        {
	        get => true; 
	        set
	        {
		        
	        }
        }
    }
}
