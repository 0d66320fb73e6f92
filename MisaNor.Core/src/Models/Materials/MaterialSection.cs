/*
 * Models a material section, the top level of the material tree. It is stored in SQLite with its
 * groups linked one-to-many, and read from JSON by code and description.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MisaNor.Core.Models.Tree;
using Prinonor.Common.ObjectModel;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace MisaNor.Core.Models.Materials
{
    [Table("material_sections")]
    public class MaterialSection : IMaterialTreeMember
    {
        private string _id;

        public MaterialSection()
        {
       
        }

        public MaterialSection(string id, string name)
        {
            Id = id;
            Name = name;
        }

        [PrimaryKey]
        [MaxLength(2)]
        [JsonProperty("code")]
        public string Id
        {
            get { return _id; }
            set
            {
                MaterialLocator.RequiresLocator(value, MaterialTreeMemberKind.Section);
                // RequiresLocator for Section also accepts three-character group locators, so this
                // extra check narrows the id to exactly two characters. "12A" passes the first
                // check but is rejected here.
                if (value.Length != MaterialLocator.SectionLocatorLength)
                    throw new ArgumentException("A section id must be exactly 2 characters.", nameof(value));
                _id = value;
            }
        }

        [JsonProperty("description")]
        public string Name { get; set; }

        [IgnoreDataMember]
        [OneToMany]
        public List<MaterialGroup> MaterialGroups { get; set; }
    }

}
