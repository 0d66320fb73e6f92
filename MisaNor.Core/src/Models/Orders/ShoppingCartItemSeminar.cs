/*
 * A seminar cart line stored in its own table. It adds night and bed counts, a notice, a bed
 * period and participants that cascade with the line. The bed dates turn UTC input into local time
 * and keep only the day, and the participant list starts empty.
 */
using System;
using System.Collections.Generic;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace MisaNor.Core.Models.Orders
{
    [Table("shoppingcart_seminar_items")]
    public class ShoppingCartItemSeminar : BaseShoppingCartItemSeminar
    {
        public ShoppingCartItemSeminar()
        {
            // Participants can be added to a new line right away, without a null check.
            this.SeminarParticipants = new List<SeminarParticipant>();
        }

        [MaxLength(3)]
        public int AmountNights { get; set; }


        [MaxLength(3)]
        public int AmountSingleBeds { get; set; }

        [MaxLength(3)] 
        public int AmountDoubleBed { get; set; }

        public string Notice { get; set; }

        private DateTime _bedsFrom;
        public DateTime BedsFrom
        {
            get => _bedsFrom.Date;
            set
            {
                // Because conversion happens before truncation, it decides the day: a UTC time
                // shortly before midnight can land on the next local day.
                _bedsFrom = value.Kind == DateTimeKind.Utc ? value.ToLocalTime() : value;
                _bedsFrom = _bedsFrom.Date;
            }
        }

        private DateTime _bedsUntil;
        public DateTime BedsUntil
        {
            get => _bedsUntil.Date;
            set
            {
                _bedsUntil = value.Kind == DateTimeKind.Utc ? value.ToLocalTime() : value;
                _bedsUntil = _bedsUntil.Date;
            }
        }



        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<SeminarParticipant> SeminarParticipants { get; set; }


        /// <summary>
        /// Declared here because the seminar base class has no such columns.
        /// </summary>
        public string AlternativeArticleDescription { get; set; }
        public string AlternativeArticleId { get; set; }

        public bool NoExtendedInfos { get; set; }

        private void ShowWarning()
        {
            Mvx.IoCProvider.Resolve<IPopupCreator>().ShowSimplePopup(new PopupOptions("Achtung", "Die maximale Bestellmenge beträgt 999."), false);
        }
    }
}
