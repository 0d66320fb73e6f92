/*
 * Turns a ContactPerson's seven per-day time fields into a short list of contact times. Every day
 * is compared with Monday only. Days that share Monday's times are appended to the first entry's
 * label, and the rest stay as separate entries in weekday order. A few exact label sequences are
 * then replaced by short range names, and an unset Monday turns the first label into "nicht
 * angegeben".
 */
using System.Collections.Generic;
using MisaNor.Core.Models.Customers;

namespace MisaNor.Core.Wrapper.Customers
{
    public class ContactPersonInfoWrapper
    {
        //The contact Person
        public ContactPerson Contactperson { get; set; }

        //list of contact timing string
        public List<ContactPersonDateInfoWrapper> Dates { get; set; }

        public ContactPersonInfoWrapper(ContactPerson cp)
        {
            this.Contactperson = cp;
            this.Dates = this.CreateDates(cp);
        }

        List<ContactPersonDateInfoWrapper> CreateDates(ContactPerson cp)
        {
            // Each row passes one day's four fields in constructor order: the first pair as
            // morning from/to, the second pair as afternoon from/to.
            List<ContactPersonDateInfoWrapper> listSinlgeDays = new List<ContactPersonDateInfoWrapper>(){
                new ContactPersonDateInfoWrapper("Mo",cp.MoAb1,cp.MoBi1,cp.MoAb2,cp.MoBi2),
                new ContactPersonDateInfoWrapper("Di",cp.DiAb1,cp.DiBi1,cp.DiAb2,cp.DiBi2),
                new ContactPersonDateInfoWrapper("Mi",cp.MiAb1,cp.MiBi1,cp.MiAb2,cp.MiBi2),
                new ContactPersonDateInfoWrapper("Do",cp.DoAb1,cp.DoBi1,cp.DoAb2,cp.DoBi2),
                new ContactPersonDateInfoWrapper("Fr",cp.FrAb1,cp.FrBi1,cp.FrAb2,cp.FrBi2),
                new ContactPersonDateInfoWrapper("Sa",cp.SaAb1,cp.SaBi1,cp.SaAb2,cp.SaBi2),
                new ContactPersonDateInfoWrapper("So",cp.SoAb1,cp.SoBi1,cp.SoAb2,cp.SoBi2),
            };

            // A separate Monday instance, so renaming its Day below leaves listSinlgeDays[0]
            // unchanged.
            List<ContactPersonDateInfoWrapper> listCombinedDays = new List<ContactPersonDateInfoWrapper>(){
                new ContactPersonDateInfoWrapper("Mo",cp.MoAb1,cp.MoBi1,cp.MoAb2,cp.MoBi2),
            };

            // Example: Mo to Fr at 08:00-12:00 with Sa and So all zero gives "Mo, Di, Mi, Do, Fr"
            // plus separate Sa and So entries, because Sa and So are never compared with each
            // other.
            for (int i = 1; i < listSinlgeDays.Count; i++)
            {
                if (listSinlgeDays[0].AreDatesSame(listSinlgeDays[i]))
                {
                    listCombinedDays[0].Day = listCombinedDays[0].Day + ", " + listSinlgeDays[i].Day;
                }
                else
                {
                    listCombinedDays.Add(listSinlgeDays[i]);
                }
            }

            // Only these exact strings are shortened; a sequence with a gap such as "Mo, Di, Do"
            // stays as listed.
            if (listCombinedDays[0].Day.Equals("Mo, Di, Mi, Do, Fr"))
            {
                listCombinedDays[0].Day = "Werktags";
            }
            if (listCombinedDays[0].Day.Equals("Mo, Di, Mi, Do, Fr, Sa"))
            {
                listCombinedDays[0].Day = "Mo - Sa";
            }
            if (listCombinedDays[0].Day.Equals("Mo, Di, Mi, Do, Fr, Sa, So"))
            {
                listCombinedDays[0].Day = "Mo - So";
            }
            if (listCombinedDays[0].Day.Equals("Mo, Di, Mi, Do"))
            {
                listCombinedDays[0].Day = "Mo - Do";
            }

            // Runs after the renaming, so an unset Monday overrides any range name. The days
            // merged into it are unset as well.
            if (listCombinedDays[0].IsDefaultValue())
            {
                listCombinedDays[0].Day = "nicht angegeben";
                return listCombinedDays;
            }

            return listCombinedDays;
        }
    }
}
