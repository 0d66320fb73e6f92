/*
 * Stores one database fix per key in the synchronization_fix table. Each row holds the full name
 * of the IFixingClass implementation that performs the fix and whether the fix is done.
 */
using System;
using System.Linq;
using MisaNor.Core.Services.Database;
using Prinonor.Common;
using SQLite;

namespace MisaNor.Core.Models.Database.Fixes
{
    [Table("synchronization_fix")]
    public class SynchronizationFix
    {
        #region ctors

        public SynchronizationFix()
        {
        }

        /// <summary>
        /// Rejects a blank key, a null type, or a type that does not implement IFixingClass. Every
        /// new record starts as not done.
        /// </summary>
        public SynchronizationFix(string key, Type fixingClass)
        {
            SimpleContracts.Requires<ArgumentException>(!string.IsNullOrWhiteSpace(key), "key is null or empty!");
            SimpleContracts.RequiresNotNull(fixingClass, nameof(fixingClass));
            SimpleContracts.Requires(fixingClass.GetInterfaces().Contains(typeof(IFixingClass)),
                                     $"{fixingClass.FullName} does not implement {nameof(IFixingClass)}");

            Key = key;
            FixingClassname = fixingClass.FullName;
            Done = false;
        }

        #endregion

        #region properties

        [PrimaryKey]
        public string Key { get; set; }

        /// <summary>
        /// This property is not stored. It resolves the saved full name through Type.GetType, which
        /// yields null for a blank name or when no type is found by that name.
        /// </summary>
        [Ignore]
        public Type FixingClass => string.IsNullOrWhiteSpace(FixingClassname) ? null : Type.GetType(FixingClassname);

        public string FixingClassname { get; set; }

        public bool Done { get; set; }

        #endregion
    }
}
