/*
 * Pairs a decimal value with a date and has no behavior.
 */
using System;

namespace MisaNor.Core.Models.Articles
{
    public class DateValuePair
    {
        public decimal Value { get; set; }
        public DateTime Date { get; set; }
    }
}
