/*
 * Reads material sections and groups from the main database and shapes them for navigation. When
 * the article service reports favourite articles, a synthetic favourites entry is added. Section
 * wrappers get an icon path from GetIconPathForMaterialSection, and the favourites wrapper gets
 * its icon by passing null. Group lookup attaches articles to each group. When it is given the
 * favourites Id, it also appends one group holding all favourite articles.
 */
using System;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Materials;
using MisaNor.Core.Services.Articles;
using MisaNor.Core.Wrapper.Materials;
using Prinonor.Common.Sqlite.Services;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MisaNor.Core.Services.Materials
{
    public class MaterialService : DatabaseAware, IMaterialService
    {
        private readonly IArticleService _articleService;
        /// <summary>
        /// Shared by the favourites wrapper and the group lookup, so selecting that wrapper's Id
        /// leads GetMaterialGroupsBySectionId to add the favourites group.
        /// </summary>
        private const string FavId = "fav";

        public MaterialService(IDatabaseConnectionService connectionService, IArticleService articleService) : base(
            connectionService)
        {
            _articleService = articleService;
        }

        /// <summary>
        /// By default the section with Id "SE" is left out. Results are sorted by Id, so "01" comes
        /// before "09".
        /// </summary>
        public async Task<List<MaterialSection>> GetAllMaterialSections(bool ignoreSeminars = true)
        {
            var result = ignoreSeminars
                ? await MainConnection.GetTable<MaterialSection>(section => section.Id != "SE")
                : await MainConnection.GetTable<MaterialSection>();
            return result.OrderBy(item => item.Id).ToList();
        }

        public async Task<List<MaterialSectionWrapper>> GetAllMaterialSectionWrappers()
        {
            var sections = await GetAllMaterialSections();
            var result = sections
                .Select(materialSection => new MaterialSectionWrapper(materialSection.Id,
                    GetIconPathForMaterialSection(materialSection), materialSection.Name))
                .ToList();

            var favArticles = await _articleService.GetAllFavouriteArticles();
            // The favourites entry is appended last, and only when at least one real section
            // exists and there is at least one favourite article.
            if (favArticles != null && favArticles.Any() && result != null && result.Any())
            {
                result.Add(new MaterialSectionWrapper(FavId, GetIconPathForMaterialSection(null), "Favoriten"));
            }
            return result;
        }

        public async Task<List<MaterialGroup>> GetMaterialGroupsBySectionId(string id)
        {
            // A null or whitespace Id returns null rather than an empty list.
            if (string.IsNullOrWhiteSpace(id))
                return null;

            var groups = await MainConnection.GetTable<MaterialGroup>(o => o.MaterialSectionId == id);
            groups = groups.OrderBy(item => item.Id).ToList();

            foreach (var materialGroup in groups)
            {
                // Runs one awaited article query per group, one after another.
                materialGroup.Articles = await _articleService.GetArticlesByMaterialGroup(materialGroup);
            }

            // For "fav", any table groups for that section are kept and the "Alle Favoriten" group
            // is appended after them.
            if (!id.Equals(FavId)) return groups;

            var favArticles = await _articleService.GetAllFavouriteArticles();
            if (favArticles != null && favArticles.Any())
            {
                groups.Add(new MaterialGroup(FavId, "Alle Favoriten", true) { Articles = favArticles });
            }
            return groups;
        }

        /// <summary>
        /// Any Id not listed, such as "05" or "SE", throws, and that exception propagates out of
        /// GetAllMaterialSectionWrappers.
        /// </summary>
        public string GetIconPathForMaterialSection(MaterialSection section)
        {
            if (section == null)
                return "/Assets/cat_favoriten.png";

            switch (section.Id)
            {
                case "01": return "/Assets/cat_alpecin.png";
                case "02": return "/Assets/cat_haircare.png";
                case "03": return "/Assets/cat_werbemittel.png";
                case "04": return "/Assets/cat_pflegendeKosmetik.png";
                case "06": return "/Assets/cat_dekorativeKosmetik.png";
                case "07": return "/Assets/cat_angebote.png";
                case "08": return "/Assets/cat_sondergroessen.png";
                case "09": return "/Assets/cat_auslaufartikel.png";
                default: throw new ArgumentOutOfRangeException("MaterialService::GetIconPathForMaterialSection::Unknown ID " + section.Id);
            }
        }
    }
}
