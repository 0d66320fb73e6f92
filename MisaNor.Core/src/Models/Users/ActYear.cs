/*
 * Stores one year per ActYearType in SQLite, keyed by the type. Name always returns the enum name
 * of Type and ignores assignment.
 */
namespace MisaNor.Core.Models.Users
{
    using SQLite;

    [Table("act_year")]
    public class ActYear
    {
        [PrimaryKey]
        public ActYearType Type { get; set; }

        public string Name
        {
            get => Type.ToString();
            set { }
        }

        public int Year { get; set; }

        public ActYear()
        {
        }

        public ActYear(ActYearType type, int year)
        {
            Type = type;
            Year = year;
        }
    }
}
