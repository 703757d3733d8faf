/*
 * Checks the metadata service of the context for tenant 1 and user 1 against the database.
 * Categories and their tree of entries are added, read through cached and uncached overloads,
 * edited, enabled or disabled, and moved between parents and categories. A random suffix per
 * instance keeps every code unique, so filters on it see only this test's rows. Cached lists
 * refresh in the background, so tests call Settle before cached reads and otherwise pass false to
 * skip the cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Meltalix.YeeOffice.Context;
using Meltalix.YeeOffice.Metadata;
using Xunit;

namespace Backend.Tests
{
    public class MetadataServiceTests
    {
        /// <summary>
        /// xUnit builds a new class instance per test, so each test has its own service and suffix.
        /// </summary>
        private readonly IMetadataService svc = new ContextFactory().CreateAppContext(1, 1).GetMetadataService();
        private readonly string s = Guid.NewGuid().ToString("N");

        // The manager refreshes its cached lists with fire-and-forget tasks: let them finish, then
        // reload (isCache false) so that cached reads after this see every write before it.
        private void Settle(long categoryID)
        {
            // The pause only gives pending refreshes time; the two uncached reads then rebuild the
            // category list and this category's entries.
            Thread.Sleep(300);
            svc.GetCategoriesByTenantID(false);
            svc.GetListByCategoryID(categoryID, false);
        }

        private static long[] Ids<T>(IEnumerable<T> list, Func<T, long> id)
        {
            return list.Select(id).ToArray();
        }

        [Fact]
        public void CategoriesAreAddedReadByTenantStatusAndIdAndEdited()
        {
            long on = svc.CategoryAdd("c" + s, "Colors", true, "{}", "e", "d");
            long off = svc.CategoryAdd("d" + s, "Sizes", false, null, null, null);
            // Ids rise with each add, so the second category gets the larger id.
            Assert.True(on > 0 && off > on);

            var mine = svc.GetCategoriesByTenantID(false).Where(c => c.Code.EndsWith(s)).ToList();
            Assert.Equal(new[] { on, off }, Ids(mine, c => c.CategoryID));
            var m = mine[0];
            // Enabled is stored as status 1, and CreatedBy is the context's user 1.
            Assert.Equal((1L, "c" + s, "Colors", 1, "{}", "e", "d", 1L), (m.TenantID, m.Code, m.Name, m.Status, m.Localization, m.Ext, m.Description, m.CreatedBy));

            Settle(on);
            Assert.Contains(svc.GetCategoriesByTenantID(), c => c.CategoryID == off);
            var enabled = svc.GetCategories(MetadataEnum.Status.Enabled);
            Assert.Contains(enabled, c => c.CategoryID == on);
            Assert.DoesNotContain(enabled, c => c.CategoryID == off);
            Assert.Equal(new[] { off }, Ids(svc.GetCategories(MetadataEnum.Status.Disabled, false).Where(c => c.Code.EndsWith(s)), c => c.CategoryID));
            Assert.Equal(2, svc.GetCategories(MetadataEnum.Status.All).Count(c => c.Code.EndsWith(s)));
            Assert.Equal("Sizes", svc.GetCategoryByID(off).Name);
            Assert.Null(svc.GetCategoryByID(-1, false));

            Assert.True(svc.CategoryEditByID(on, "Colours", false, "l2", "e2", "d2"));
            m = svc.GetCategoryByID(on, false);
            // The edit keeps Code and rewrites name, status and the three text fields.
            Assert.Equal(("c" + s, "Colours", 0, "l2", "e2", "d2"), (m.Code, m.Name, m.Status, m.Localization, m.Ext, m.Description));
            Assert.True(svc.CategoryEditStatus(off, true));
            Assert.Equal(1, svc.GetCategoryByID(off, false).Status);
            Assert.False(svc.CategoryEditStatus(-1, true));
        }

        [Fact]
        public void EntriesAreReadByCategoryLevelParentIdAndCode()
        {
            long cat = svc.CategoryAdd("m" + s, "Tree", true, null, null, null);
            // Arguments are category, level, parent, code, name, order, enabled, then mapping,
            // localization, ext, description; level 1 entries use the category id as parent.
            long a = svc.MetadataAdd(cat, 1, cat, "a" + s, "A", 2, true, "map", "loc", "ext", "desc");
            long b = svc.MetadataAdd(cat, 1, cat, "b" + s, "B", 1, false, null, null, null, null);
            long a1 = svc.MetadataAdd(cat, 2, a, "a1" + s, "A1", 1, true, null, null, null, null);
            long a2 = svc.MetadataAdd(cat, 2, a, "a2" + s, "A2", 2, false, null, null, null, null);
            Settle(cat);

            // Ordered by level, then order, then id.
            var all = svc.GetListByCategoryID(cat, false);
            // At level 1, b has order 1 and a order 2, so b comes first; a1 and a2 then follow by
            // their orders 1 and 2.
            Assert.Equal(new[] { b, a, a1, a2 }, Ids(all, x => x.ID));
            var e = all[1];
            Assert.Equal((1L, cat, 1, cat, "a" + s, "A", 2, 1, "map", "loc", "ext", "desc", 1L),
                (e.TenantID, e.CategoryID, e.Level, e.ParentId, e.Code, e.Name, e.Order, e.Status, e.Mapping, e.Localization, e.Ext, e.Description, e.CreatedBy));

            Assert.Equal(new[] { b, a }, Ids(svc.MetadataGetListByCategoryIdAndLevel(cat, 1, MetadataEnum.Status.All, false), x => x.ID));
            Assert.Equal(new[] { a2 }, Ids(svc.MetadataGetListByCategoryIdAndLevel(cat, 2, MetadataEnum.Status.Disabled, false), x => x.ID));
            Assert.Equal(new[] { a1, a2 }, Ids(svc.MetadataGetListByParentID(cat, a, MetadataEnum.Status.All, false), x => x.ID));
            // The category id as parent gives the top level; with Enabled only, a remains because
            // b was added disabled.
            Assert.Equal(new[] { a }, Ids(svc.MetadataGetListByParentID(cat, cat, MetadataEnum.Status.Enabled, false), x => x.ID));
            Assert.Equal("A1", svc.MetadataGetByID(cat, a1, false).Name);
            // The entry must belong to the given category, so the same id under cat + 1 gives
            // null.
            Assert.Null(svc.MetadataGetByID(cat + 1, a1, false));

            Settle(cat);
            Assert.Equal(4, svc.GetListByCategoryID(cat).Count);
            Assert.Equal(new[] { a }, Ids(svc.MetadataGetListByCategoryIdAndLevel(cat, 1, MetadataEnum.Status.Enabled), x => x.ID));
            Assert.Equal(new[] { a1 }, Ids(svc.MetadataGetListByParentID(cat, a, MetadataEnum.Status.Enabled), x => x.ID));
            Assert.Equal(b, svc.MetadataGetByID(cat, b).ID);

            // Codes match case-insensitively; the category's own code as parent code gives the top level.
            Assert.Equal(new[] { a }, Ids(svc.MetadataGetListByCode("M" + s, "m" + s), x => x.ID));
            // Parent code "A"+s matches a's lowercase code, and the default filter drops disabled
            // a2, leaving a1.
            Assert.Equal(new[] { a1 }, Ids(svc.MetadataGetListByCode("m" + s, "A" + s), x => x.ID));
            Assert.Equal(new[] { a1, a2 }, Ids(svc.MetadataGetListByCode("m" + s, "a" + s, MetadataEnum.Status.All), x => x.ID));
            Assert.Empty(svc.MetadataGetListByCode("m" + s, "b" + s));
            Assert.Empty(svc.MetadataGetListByCode("x" + s, "x" + s));
            Assert.Equal(new[] { a }, Ids(svc.MetadataGetListByCode("m" + s, false), x => x.ID));
            // The bool chooses top level only or every level; with the default filter, disabled b
            // and a2 are left out.
            Assert.Equal(new[] { a, a1 }, Ids(svc.MetadataGetListByCode("m" + s, true), x => x.ID));
            Assert.Equal(new[] { b, a }, Ids(svc.MetadataGetListByCode("m" + s, false, MetadataEnum.Status.All), x => x.ID));
            Assert.Equal(new[] { b, a, a1, a2 }, Ids(svc.MetadataGetListByCode("m" + s, true, MetadataEnum.Status.All), x => x.ID));
            // The status filters the category too: an enabled category gives no Disabled entries.
            Assert.Empty(svc.MetadataGetListByCode("m" + s, true, MetadataEnum.Status.Disabled));
        }

        [Fact]
        public void EntriesAreEditedAndMovedWithTheirSubtree()
        {
            long cat = svc.CategoryAdd("p" + s, "From", true, null, null, null);
            long other = svc.CategoryAdd("q" + s, "To", true, null, null, null);
            long a = svc.MetadataAdd(cat, 1, cat, "a" + s, "A", 1, true, null, null, null, null);
            long b = svc.MetadataAdd(cat, 1, cat, "b" + s, "B", 2, true, null, null, null, null);
            long a1 = svc.MetadataAdd(cat, 2, a, "a1" + s, "A1", 1, true, null, null, null, null);
            long a2 = svc.MetadataAdd(cat, 2, a, "a2" + s, "A2", 2, true, null, null, null, null);
            Settle(cat);

            // After category and id come name, mapping, localization, ext, description, enabled
            // and order; code and level stay unchanged.
            Assert.True(svc.MetadataEditByID(cat, a, "A'", "m2", "l2", "e2", "d2", false, 9));
            var e = svc.MetadataGetByID(cat, a, false);
            Assert.Equal(("a" + s, 1, "A'", "m2", "l2", "e2", "d2", 0, 9), (e.Code, e.Level, e.Name, e.Mapping, e.Localization, e.Ext, e.Description, e.Status, e.Order));
            Assert.True(svc.MetadataEditStatusById(true, cat, a));
            Assert.Equal(1, svc.MetadataGetByID(cat, a, false).Status);
            // The category must match the entry, so the same id under the other category fails.
            Assert.False(svc.MetadataEditStatusById(true, other, a));
            Assert.True(svc.MetadataEditStatusByCategoryId(false, cat));
            Assert.All(svc.GetListByCategoryID(cat, false), x => Assert.Equal(0, x.Status));
            Assert.True(svc.MetadataEditStatusByCategoryId(true, cat));
            Assert.Equal(4, svc.MetadataGetListByCategoryIdAndLevel(cat, 1, MetadataEnum.Status.Enabled, false).Count
                + svc.MetadataGetListByCategoryIdAndLevel(cat, 2, MetadataEnum.Status.Enabled, false).Count);

            // Within the category under another parent; an entry cannot go below its own subtree.
            Assert.True(svc.MetadataMoveByID(a2, cat, b, cat));
            Assert.Equal(new[] { a2 }, Ids(svc.MetadataGetListByParentID(cat, b, MetadataEnum.Status.All, false), x => x.ID));
            // b cannot go under a2, since a2 now sits below b.
            Assert.False(svc.MetadataMoveByID(b, cat, a2, cat));

            // To the top of another category: the child follows, keeping its parent.
            Assert.True(svc.MetadataMoveByID(a, cat, other, other));
            Assert.Equal(new[] { b, a2 }, Ids(svc.GetListByCategoryID(cat, false), x => x.ID));
            var moved = svc.GetListByCategoryID(other, false);
            // a lands at level 1 under the other category's id, and a1 keeps a as parent at level
            // 2.
            Assert.Equal(new[] { (a, other, 1), (a1, a, 2) }, moved.Select(x => (x.ID, x.ParentId, x.Level)));

            // newParentID equal to the id puts the entry at the top level.
            Assert.True(svc.MetadataMoveByID(a1, other, a1, other));
            Settle(other);
            // Both are now top level in other; a1 comes first because its order 1 ranks ahead of
            // a's order 9.
            Assert.Equal(new[] { a1, a }, Ids(svc.MetadataGetListByCode("q" + s, false), x => x.ID));
            Assert.Equal(1, svc.MetadataGetByID(other, a1).Level);
        }
    }
}
