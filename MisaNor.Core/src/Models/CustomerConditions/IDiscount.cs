/*
 * Defines the two discount kinds and a synchronizable discount contract with a validity period, a
 * deletion mark, a condition number and a customer-tree kind paired with an id string.
 */
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Synchronization;
using System;

namespace MisaNor.Core.Models.CustomerConditions
{
    public enum DiscountKind
    {
        Percental,
        NetPrice
    }

    public interface IDiscount : ISynchronizable
    {
        bool Deleted { get; set; }
        System.DateTime ValidFrom { get; set; }
        System.DateTime ValidUntil { get; set; }
        DiscountKind Kind { get; }
        CustomerTreeMemberKind IndividualsKind { get; set; }
        string IndividualsId { get; set; }
        string ConditionNumber { get; set; }
    }
}
