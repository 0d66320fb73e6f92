/*
 * Stores named functions in contactperson_functions, which ContactPerson.FunctionId references by
 * key.
 */
using SQLite;

namespace MisaNor.Core.Models.Customers
{
    [Table("contactperson_functions")]
    public class ContactPersonFunction
    {
        [PrimaryKey]
        [AutoIncrement]
        public int? Id { get; set; }

        public string Function { get; set; }
    }
}
