/*
 * Bundles product, material, article, address, location, customer, tour, user, shipping and
 * payment condition, and customer attribute data into one object for interchange. Related
 * collections sit in the nested holder classes, and the rest are plain lists. The constructor
 * gives every member an empty holder or list, so a new instance has no null member, and it stamps
 * the instance with its creation time.
 */
using System;
using System.Collections.Generic;
using MisaNor.Core.Models.Articles;
using MisaNor.Core.Models.Common;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Materials;
using MisaNor.Core.Models.Products;
using MisaNor.Core.Models.Tours;
using MisaNor.Core.Models.Users;

namespace MisaNor.Core.Models.Database.Interchange
{
    public class InterchangeData
    {
        public DateTime Created { get; set; }
        public ProductData ProductData { get; set; }
        public MaterialData MaterialData { get; set; }
        public List<Article> Articles { get; set; }
        public List<Address> Addresses { get; set; }
        public List<Location> Locations { get; set; }
        public CustomerData CustomerData { get; set; }
        public TourData TourData { get; set; }
        public UserData UserData { get; set; }
        public List<ShippingCondition> ShippingConditions { get; set; }
        public List<PaymentCondition> PaymentConditions { get; set; }
        public List<CustomerAttributeValue> AttributeValues { get; set; }
        public List<CustomerAttributeName> AttributeNames { get; set; }

        public InterchangeData()
        {
            // Taken from DateTime.Now, so the stamp is local time, not UTC.
            Created = DateTime.Now;
            ProductData = new ProductData();
            MaterialData = new MaterialData();
            Articles = new List<Article>();
            Addresses = new List<Address>();
            Locations = new List<Location>();
            CustomerData = new CustomerData();
            TourData = new TourData();
            UserData = new UserData();
            ShippingConditions = new List<ShippingCondition>();
            PaymentConditions = new List<PaymentCondition>();
            AttributeValues = new List<CustomerAttributeValue>();
            AttributeNames = new List<CustomerAttributeName>();
        }
    }
}
