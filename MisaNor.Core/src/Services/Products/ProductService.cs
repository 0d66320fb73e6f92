/*
 * Builds tree views of the product catalogue, which runs section → group → subgroup → product,
 * from four tables read whole through MainConnection. Two builders differ mainly in wrapper types:
 * conditions use ConditionHeader/ConditionEntry, and statistics use StatisticHeader/StatisticEntry
 * under an extra root header. Each returns one flat ObservableCollection in depth-first order.
 * Nesting is also recorded through each wrapper's parent argument and the parents' Children lists.
 * Cancellation ends the build early and hands back what was built so far. A third method turns
 * basket articles into distinct section headers, using each article's product locator.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Products;
using MisaNor.Core.Services.Articles;
using MisaNor.Core.Wrapper.Conditions;
using MisaNor.Core.Wrapper.Orders.Detail;
using MisaNor.Core.Wrapper.Statistics;
using Prinonor.Common.Sqlite.Services;
#pragma warning disable 618

namespace MisaNor.Core.Services.Products
{
    /// <summary>
    /// MainConnection comes from the DatabaseAware base, which receives the connection service
    /// passed to the constructor.
    /// </summary>
    public class ProductService : DatabaseAware, IProductService
    {
        private readonly IArticleService _articleService;

        public ProductService(IDatabaseConnectionService connectionProvider,
                              IArticleService articleService) : base(
            connectionProvider)
        {
            _articleService = articleService;
        }

        /// <summary>
        /// The result is flat and depth-first: each section is followed by its groups, each group
        /// by its subgroups and each subgroup by its products. Example: section A with group G,
        /// subgroup S and products P1 and P2 yields [A, G, S, P1, P2].
        /// </summary>
        public async Task<ObservableCollection<ConditionWrapper<IProductTreeMember>>>
            GetProductWrappers(
                CancellationToken cancellationToken = default)
        {
            var res = new ObservableCollection<ConditionWrapper<IProductTreeMember>>();

            // All four tables are loaded completely before building, so every later parent/child
            // match runs in memory with no further queries.
            var sections = await MainConnection.GetTable<ProductSection>(null, false, true,
                                                                         cancellationToken);
            var groups = await MainConnection.GetTable<ProductGroup>(null, false, true,
                                                                     cancellationToken);
            var subGroups = await MainConnection.GetTable<ProductSubGroup>(null, false, true,
                                                                           cancellationToken);
            var products = await MainConnection.GetTable<Product>(null, false, true,
                                                                  cancellationToken);

            // Sections are ordered by Id, the other levels by Code. Where keeps this order, so
            // siblings under one parent appear in Code order. Example: groups with Codes 20 and 10
            // in one section come out as 10, then 20.
            sections = sections.OrderBy(item => item.Id).ToList();
            groups = groups.OrderBy(item => item.Code).ToList();
            subGroups = subGroups.OrderBy(item => item.Code).ToList();
            products = products.OrderBy(item => item.Code).ToList();


            foreach (var productSection in sections)
            {
                // Cancellation is checked before each node at every level. It returns the
                // partially filled list instead of throwing, so callers must not assume the tree
                // is complete.
                if (cancellationToken.IsCancellationRequested)
                {
                    Prinonor.Common.Debugging.Logger.Info("cancelled");
                    return res;
                }

                var sectionHeader =
                    new ConditionHeader<IProductTreeMember>(productSection.Name,
                                                            productSection.Id,
                                                            productSection);

                res.Add(sectionHeader);

                // Each Where scans the full group list, so the cost grows with sections × groups.
                // A group whose SectionId matches no section is never added.
                var tmpGroups = groups.Where(item => item.SectionId == sectionHeader.Id).ToList();

                foreach (var productGroup in tmpGroups)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        Prinonor.Common.Debugging.Logger.Info("cancelled");
                        return res;
                    }

                    var groupHeader = new ConditionHeader<IProductTreeMember>(productGroup.Name,
                                                                              productGroup.Id,
                                                                              productGroup,
                                                                              sectionHeader);

                    // ??= creates the list only when the first child arrives. This method gives a
                    // childless header no list of its own.
                    sectionHeader.Children ??= new List<ConditionWrapper<IProductTreeMember>>();
                    sectionHeader.Children.Add(groupHeader);

                    // The group is added to the flat list right after its section and before its
                    // subgroups, which keeps the depth-first order.
                    res.Add(groupHeader);

                    var tmpSubGroups = subGroups.Where(item => item.GroupId == groupHeader.Id)
                                                .ToList();

                    foreach (var productSubGroup in tmpSubGroups)
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            Prinonor.Common.Debugging.Logger.Info("cancelled");
                            return res;
                        }

                        var subGroupHeader =
                            new ConditionHeader<IProductTreeMember>(productSubGroup.Name,
                                                                    productSubGroup.Id,
                                                                    productSubGroup,
                                                                    groupHeader);

                        res.Add(subGroupHeader);

                        groupHeader.Children ??=
                            new List<ConditionWrapper<IProductTreeMember>>();
                        groupHeader.Children.Add(subGroupHeader);

                        // A product appears only if its SubGroupId matches a subgroup that was
                        // itself reached through a group and section. Example: a product with
                        // SubGroupId 7 is dropped when no reachable subgroup has that Id.
                        var tmpProducts = products.Where(item => item.SubGroupId == subGroupHeader.Id)
                                                  .ToList();

                        foreach (var tmpProduct in tmpProducts)
                        {
                            if (cancellationToken.IsCancellationRequested)
                            {
                                Prinonor.Common.Debugging.Logger.Info("cancelled");
                                return res;
                            }

                            // Products become leaf entries rather than headers, and nothing is
                            // ever added under them.
                            var product = new ConditionEntry<IProductTreeMember>(tmpProduct.Name,
                                                                                 tmpProduct.Id,
                                                                                 tmpProduct,
                                                                                 subGroupHeader);

                            res.Add(product);
                            subGroupHeader.Children ??=
                                new List<ConditionWrapper<IProductTreeMember>>();
                            subGroupHeader.Children.Add(product);
                        }
                    }
                }
            }

            // When not cancelled, the list holds every reachable node exactly once.
            return res;
        }

        /// <summary>
        /// Builds the same depth-first structure with statistic wrappers, but first inserts a root
        /// "Alle Produkte" header that parents every section. Example: one section with one group
        /// yields [root, section, group].
        /// </summary>
        public async Task<ObservableCollection<StatisticWrapper<IProductTreeMember>>>
            GetProductWrappersForStatistics(
                CancellationToken cancellationToken = default)
        {
            var res = new ObservableCollection<StatisticWrapper<IProductTreeMember>>();

            var sections = await MainConnection.GetTable<ProductSection>(null, false, true,
                                                                         cancellationToken);
            var groups = await MainConnection.GetTable<ProductGroup>(null, false, true,
                                                                     cancellationToken);
            var subGroups = await MainConnection.GetTable<ProductSubGroup>(null, false, true,
                                                                           cancellationToken);
            var products = await MainConnection.GetTable<Product>(null, false, true,
                                                                  cancellationToken);

            sections = sections.OrderBy(item => item.Id).ToList();
            groups = groups.OrderBy(item => item.Code).ToList();
            subGroups = subGroups.OrderBy(item => item.Code).ToList();
            products = products.OrderBy(item => item.Code).ToList();

            // The root has no Id, no underlying item and no parent, all passed as null. It is the
            // first element even when no sections exist.
            var allHeader =
                new StatisticHeader<IProductTreeMember>("Alle Produkte", null, null, null);

            res.Add(allHeader);

            foreach (var productSection in sections)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    Prinonor.Common.Debugging.Logger.Info("cancelled");
                    return res;
                }

                // Sections are parented to the root here, unlike the condition tree, where
                // sections have no parent.
                var sectionHeader =
                    new StatisticHeader<IProductTreeMember>(productSection.Name, productSection.Id,
                                                            productSection, allHeader);

                res.Add(sectionHeader);

                var tmpGroups = groups.Where(item => item.SectionId == sectionHeader.Id).ToList();

                foreach (var productGroup in tmpGroups)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        Prinonor.Common.Debugging.Logger.Info("cancelled");
                        return res;
                    }

                    var groupHeader = new StatisticHeader<IProductTreeMember>(productGroup.Name,
                                                                              productGroup.Id,
                                                                              productGroup,
                                                                              sectionHeader);

                    sectionHeader.Children ??=
                        new List<StatisticWrapper<IProductTreeMember>>();
                    sectionHeader.Children.Add(groupHeader);

                    res.Add(groupHeader);

                    var tmpSubGroups = subGroups.Where(item => item.GroupId == groupHeader.Id)
                                                .ToList();

                    foreach (var productSubGroup in tmpSubGroups)
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            Prinonor.Common.Debugging.Logger.Info("cancelled");
                            return res;
                        }

                        var subGroupHeader =
                            new StatisticHeader<IProductTreeMember>(productSubGroup.Name,
                                                                    productSubGroup.Id,
                                                                    productSubGroup,
                                                                    groupHeader);

                        res.Add(subGroupHeader);

                        groupHeader.Children ??=
                            new List<StatisticWrapper<IProductTreeMember>>();
                        groupHeader.Children.Add(subGroupHeader);

                        var tmpProducts = products.Where(item => item.SubGroupId == subGroupHeader.Id)
                                                  .ToList();

                        foreach (var tmpProduct in tmpProducts)
                        {
                            if (cancellationToken.IsCancellationRequested)
                            {
                                Prinonor.Common.Debugging.Logger.Info("cancelled");
                                return res;
                            }

                            // Leaves are StatisticEntry objects attached to their subgroup header,
                            // just like the condition entries.
                            var product =
                                new StatisticEntry<IProductTreeMember>(tmpProduct.Name,
                                                                       tmpProduct.Id,
                                                                       tmpProduct,
                                                                       subGroupHeader);

                            res.Add(product);
                            subGroupHeader.Children ??=
                                new List<StatisticWrapper<IProductTreeMember>>();
                            subGroupHeader.Children.Add(product);
                        }
                    }
                }

                // Each section joins the root's Children only after its whole subtree has been
                // built, so the root's children follow the section Id order.
                allHeader.Children ??= new List<StatisticWrapper<IProductTreeMember>>();
                allHeader.Children.Add(sectionHeader);
            }

            return res;
        }

        /// <summary>
        /// Accepts any basket element type but uses only OrderListArticle items. It returns one
        /// header per distinct section referenced by those articles, sorted by section Id. Example:
        /// articles located in sections 3, 1 and 3 produce headers for 1 and 3.
        /// </summary>
        public async Task<List<OrderListSectionHeader>> GetProductSectionsByBasket<T>(
            IEnumerable<T> basket,
            CancellationToken cancellationToken = default)
        {
            // OfType drops items of other types and null items. A null basket makes it throw
            // ArgumentNullException.
            var articles = basket.OfType<OrderListArticle>();

            var result = new List<OrderListSectionHeader>();

            // Only the section table is needed, because a locator is resolved straight to its
            // section.
            var sections = await MainConnection.GetTable<ProductSection>(null, false, true,
                                                                         cancellationToken);

            foreach (var article in articles)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    Prinonor.Common.Debugging.Logger.Info("cancelled");
                    return result;
                }

                // Articles without a locator value cannot be placed in a section and are skipped.
                if (article.ProductLocatorValue == null)
                {
                    continue;
                }

                var locator = new ProductLocator(article.ProductLocatorValue);

                // This is a linear lookup per article. A locator whose section does not exist in
                // the table contributes nothing.
                var section = sections.FirstOrDefault(item => item.Id == locator.Section);

                // Checking the headers already collected keeps each section once, however many
                // articles point to it.
                if (section == null || result.Exists(item => item.SectionId == section.Id)) continue;

                var header = new OrderListSectionHeader(section.Name, section.Id, null);

                result.Add(header);
            }

            // Sorting happens only here, so a cancelled call returns its headers unsorted, in the
            // order their sections were first seen.
            return result.OrderBy(item => item.SectionId).ToList();
        }
    }
}
