/*
 * Wraps a tour for a selectable list and adds selection, drop and edit flags that each raise a
 * change notification when set. The constructor takes the tour and the edit flag.
 */
using MisaNor.Core.Models.Tours;
using MvvmCross.ViewModels;
using System.Linq.Expressions;

namespace MisaNor.Core.Wrapper.Tours
{
    public class TourWrapper : MvxViewModel
    {
        private bool _isSelected;
        private Tour _tour;
        private bool _allowDrop;
        private bool _isEditable;

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                RaisePropertyChanged(() => IsSelected);
            }
        }

        public Tour Tour
        {
            get => _tour;
            set
            {
                _tour = value;
                RaisePropertyChanged(() => Tour);
            }
        }

        public bool AllowDrop 
        {
            get => _allowDrop;
            
            set
            {
                _allowDrop = value;
                RaisePropertyChanged(() => AllowDrop);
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
        /// New wrappers start unselected and accept drops whatever the edit flag says; callers
        /// change these later through the notifying setters.
        /// </summary>
        public TourWrapper(Tour tour, bool isEditable)
        {
            IsEditable = isEditable;
            Tour = tour;
            IsSelected = false;
            AllowDrop = true;
        }
    }
}
