/*
 * Declares reading material sections as models or wrappers, reading the material groups of a
 * section by id, and getting an icon path for each section.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MisaNor.Core.Models.Materials;
using MisaNor.Core.Wrapper.Materials;

namespace MisaNor.Core.Services.Materials
{
    public interface IMaterialService
    {
        Task<List<MaterialSection>> GetAllMaterialSections(bool ignoreSeminars = true);

        Task<List<MaterialSectionWrapper>> GetAllMaterialSectionWrappers();

        Task<List<MaterialGroup>> GetMaterialGroupsBySectionId(string id);

        string GetIconPathForMaterialSection(MaterialSection section);
    }
}
