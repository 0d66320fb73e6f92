/*
 * Models a material group, stored in SQLite and read from JSON. Its id is a three-character
 * material locator whose first two characters name its parent MaterialSection. Favorite groups
 * skip the locator check and have no section. The section link and the article list are excluded
 * from data-contract serialization.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using MisaNor.Core.Models.Articles;
using MisaNor.Core.Models.Tree;
using Prinonor.Common.ObjectModel;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace MisaNor.Core.Models.Materials
{
    [Table("material_groups")]
    public class MaterialGroup : IMaterialTreeMember
    {
        private string _id;

        public MaterialGroup()
        {
            IsFavoriteGroup = false;
        }
        public MaterialGroup(string id, string name)
        {
            Id = id;
            Name = name;
            IsFavoriteGroup = false;
        }

        public MaterialGroup(string id, string name, bool isFavoriteGroup)
        {
            // IsFavoriteGroup is set before Id because the Id setter reads it. In the other order,
            // a favorite id that is not a locator would be rejected.
            IsFavoriteGroup = isFavoriteGroup;
            Id = id;
            Name = name;
        }

        [PrimaryKey]
        [MaxLength(MaterialLocator.GroupLocatorLength)]
        [JsonProperty("mvgr4")]
        public string Id
        {
            get { return _id; }
            set
            {
                // A group id must pass as a group locator, which means exactly three characters,
                // such as "12A".
                if (!IsFavoriteGroup)
                {
                    MaterialLocator.RequiresLocator(value, MaterialTreeMemberKind.Group);
                }
                _id = value;
                
            }
        }

        [JsonProperty("description")]
        public string Name { get; set; }

        [IgnoreDataMember]
        [ForeignKey(typeof(MaterialSection))]
        public string MaterialSectionId
        {
            get
            {
                // Derived from Id, so "12A" gives "12". The empty setter accepts assignments
                // without changing anything.
                return IsFavoriteGroup ? null : 
                       MaterialLocator.Extract(Id, MaterialTreeMemberKind.Section);
            }
            set {}
        }
        
        [IgnoreDataMember]
        [ManyToOne]
        public MaterialSection Section { get; set; }

        [IgnoreDataMember]
        [OneToMany]
        public List<Article> Articles { get; set; }

        [Ignore]
        public bool IsFavoriteGroup { get; set; }
    }
}
