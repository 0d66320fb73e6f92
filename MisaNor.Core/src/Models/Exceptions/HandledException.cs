/*
 * Stores the details of a caught exception as a row in a SQLite table, tagged with a district id
 * and the local time it was recorded. The constructors that take data copy the type name, source,
 * message and stack trace, either from a live Exception or from plain strings. Every constructor
 * stamps DateTime.Now.
 */
using System;
using MisaNor.Core.Converter;
using Prinonor.Common.ObjectModel;
using SQLite;

namespace MisaNor.Core.Models.Exceptions
{
    [Table("handled_exceptions")]
    public  class HandledException
    {
        private DateTime _exceptionDate;

        [PrimaryKey, AutoIncrement]
        public int? Id { get; set; }

        public string DistrictId { get; set; }
        public string Type { get; set; }
        public string Source { get; set; }
        public string Message { get; set; }
        public string Stacktrace { get; set; }
        public DateTime ExceptionDate
        {
            get
            {
                return _exceptionDate;
            }
            set
            {
                // A UTC value is turned into local time, while Local and Unspecified values are
                // kept as given, so the field never holds a UTC-kind time.
                _exceptionDate= value.Kind==DateTimeKind.Utc ? value.ToLocalTime():value;
            }
        }

        public HandledException()
        {
            ExceptionDate = DateTime.Now;
        }

        public HandledException(string districtId, Exception e)
        {
            DistrictId = districtId;
            Type = e.GetType().ToString();
            Source = e.Source;
            Message = e.Message;
            Stacktrace = e.StackTrace;
            ExceptionDate = DateTime.Now;
        }
        
        public HandledException(string districtId, string type, string source, string message, string stacktrace)
        {
            DistrictId = districtId;
            Type = type;
            Source = source;
            Message = message;
            Stacktrace = stacktrace;
            ExceptionDate = DateTime.Now;
        }
    }
}
