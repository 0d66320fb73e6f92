/*
 * Holds material sections and groups for interchange. The constructor creates both lists empty, so
 * callers can add to them without null checks.
 */
using System.Collections.Generic;
using MisaNor.Core.Models.Materials;
using MisaNor.Core.Models.Products;

namespace MisaNor.Core.Models.Database.Interchange
{
    public class MaterialData
    {
        public List<MaterialSection> Sections { get; set; }

        public List<MaterialGroup> Groups { get; set; }

        public MaterialData()
        {
            Sections = new List<MaterialSection>();
            Groups = new List<MaterialGroup>();
        }
    }
}
