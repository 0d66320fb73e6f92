/*
 * Flattens the deserialized product hierarchy into four layers: sections, groups, subgroups and
 * products. It gives every node below a section a composite Id built from its parent's Id and its
 * own Code, then writes all four layers in a single transaction. Migrate first walks the whole
 * tree, collecting groups, subgroups and products into separate lists, and writes nothing during
 * the walk. Only afterwards does it save the lists and commit.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MisaNor.Core.Annotations;
using MisaNor.Core.CustomEventArgs;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Products;
using MisaNor.Core.Services.Synchronization;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite.Database;
using Newtonsoft.Json;

namespace MisaNor.Core.RestWrapper.Products
{
    [Endpoint("producthierarchy")]
    public class ProductHierarchyRestWrapper : BaseRestWrapper<ProductSection>
    {
        /// <summary>
        /// Sections deserialized from the payload; Migrate rewrites their child Ids and saves the
        /// sections themselves last.
        /// </summary>
        [JsonProperty("product_hierarchy")]
        public List<ProductSection> ProductSections { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("cursor")]
        public string Cursor { get; set; }

        public override async Task<bool> Migrate(SQLiteAsyncConnection connection, ISynchronizationService synchronizationService, int pageNumber = -1)
        {
            Logger.Log($"Migrate von Type: {Type} wird ausgeführt", Severity.Trace);
            var success = true;
            var step = 0;

            var totalWatch = Stopwatch.StartNew();

            var groups = new List<ProductGroup>();
            var subGroups = new List<ProductSubGroup>();
            var products = new List<Product>();
            totalWatch.Stop();
            // A missing payload returns false before any transaction is opened, so there is
            // nothing to roll back.
            if (ProductSections == null) return false;

            var total = ProductSections.Count;

            // All writes below share this one transaction; each exit path commits it, rolls it
            // back, or rethrows after a rollback.
            await connection.BeginTransaction();

            foreach (var productSection in ProductSections)
            {
                // These locals hold the node currently being processed so the catch block can log
                // where a failure happened; each nested loop clears the names and keys of the
                // levels below it.
                var sectionName = productSection.Name;
                var groupName = string.Empty;
                var subGroupName = string.Empty;
                var productName = string.Empty;
                var sectionKey = productSection.Id;
                var groupKey = string.Empty;
                var subGroupKey = string.Empty;
                var productKey = string.Empty;
                try
                {
                    if (SynchronizationService.CancelSync)
                    {
                        Logger.Log($"CancelSync == true; Migrate wird abgebrochen", Severity.Trace);
                        // Cancelling here commits before any UpdateItems call has run, so the
                        // groups, subgroups and products collected so far are not written.
                        await connection.Commit();
                        return success;
                    }

                    // Every section is stamped with the wrapper's Version and Cursor, including
                    // sections that the next check skips.
                    productSection.DocNum = Version;
                    productSection.Cursor = Cursor;

                    if (productSection.ProductGroups == null)
                    {
                        // A section without groups is skipped before the progress step, so the
                        // final step can stay below total; the section itself is still saved later
                        // with ProductSections.
                        continue;
                    }

                    synchronizationService.SendProgressNotification<ProductHierarchyRestWrapper>(new SynchronizationEventArgs("Produkthierarchie", ++step, total));

                    foreach (var productGroup in productSection.ProductGroups)
                    {
                        groupKey = productGroup.Id;
                        groupName = productGroup.Name;

                        subGroupKey = string.Empty;
                        subGroupName = string.Empty;
                        productName = string.Empty;
                        productKey = string.Empty;

                        // Composite Id: section Id "S1" plus group Code "G2" gives "S1G2".
                        productGroup.Id = productSection.Id + productGroup.Code;
                        groups.Add(productGroup);
                        if (productGroup.ProductSubGroups == null)
                            continue;
                        foreach (var productSubGroup in productGroup.ProductSubGroups)
                        {
                            subGroupKey = productSubGroup.Id;
                            subGroupName = productSubGroup.Name;

                            productName = string.Empty;
                            productKey = string.Empty;

                            // This uses the group Id already rewritten above, so subgroup Code
                            // "U3" gives "S1G2U3".
                            productSubGroup.Id = productGroup.Id + productSubGroup.Code;

                            subGroups.Add(productSubGroup);


                            if (productSubGroup.Products == null)
                                continue;
                            foreach (var product in productSubGroup.Products)
                            {
                                productName = product.Name;
                                productKey = product.Id;

                                // Continuing the chain, product Code "P4" gives "S1G2U3P4".
                                product.Id = productSubGroup.Id + product.Code;
                                products.Add(product);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    success = false;
                    Logger.Log($"section=[{sectionKey}:{sectionName}]; group=[{groupKey}:{groupName}]; subGroup=[{subGroupKey}:{subGroupName}]; product=[{productKey}:{productName}]", Severity.Error);
                    Logger.Log(e.Message, Severity.Error);
                    Logger.Log(e.StackTrace, Severity.Error);
                    // The exception is rethrown, so the rollback branch below is never reached
                    // from here; the transaction is rolled back first.
                    await connection.Rollback();
                    throw e;
                }
            }

            if (success)
            {
                try
                {
                    // The layers are written from the leaves up: products, then subgroups, then
                    // groups, then sections.
                    await connection.UpdateItems<Product>(products, false, false);
                    await connection.UpdateItems(subGroups, false, false);
                    await connection.UpdateItems(groups, false, false);
                    await connection.UpdateItems(ProductSections, false, false);
                }
                catch
                {
                    // A failed write rolls back the whole transaction, so no layer stays half
                    // saved, and the exception goes to the caller.
                    await connection.Rollback();
                    throw;
                }
                await connection.Commit();
            }
            else
            {
                await connection.Rollback();
            }

            // Logs the elapsed time of totalWatch under the label "Migrate".
            totalWatch.Log(null, "Migrate");

            return success;
        }
    }
}
