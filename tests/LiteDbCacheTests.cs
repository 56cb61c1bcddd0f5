/*
 * Runs LiteDbCache<T> against fresh temporary folders and checks results through the cache and by
 * reading the database file directly. The entity types each drive a different rule: Page has a
 * unique index on Slug, Note a plain index on Tag, Draft an ObjectId key, and NoId no key.
 */
using System;
using System.IO;
using System.Linq;
using LiteDB;
using QuaraNo.Cms.Common;
using Xunit;

namespace QuaraNo.Cms.LiteDBCache.Tests
{
    public class Page
    {
        public int Id { get; set; }

        [LiteDbIndex(Unique = true)]
        public string Slug { get; set; }

        public string Title { get; set; }
    }

    public class Note
    {
        public int Id { get; set; }

        [LiteDbIndex]
        public string Tag { get; set; }
    }

    public class Draft
    {
        public ObjectId Id { get; set; }
    }

    public class NoId
    {
        public string Title { get; set; }
    }

    public class LiteDbCacheTests
    {
        /// <summary>
        /// Folder expected for Page, which is its full type name with each dot written as an
        /// underscore.
        /// </summary>
        private const string PageFolder = "QuaraNo_Cms_LiteDBCache_Tests_Page";

        private static string NewFolder()
        {
            return Directory.CreateTempSubdirectory().FullName;
        }

        private static LiteDatabase OpenReadOnly(string basePath, string typeFolder)
        {
            // A read-only connection inspects the file's collections and indexes without writing
            // to them.
            return new LiteDatabase($"Filename={Path.Combine(basePath, typeFolder, "cache.db")};ReadOnly=true");
        }

        [Fact]
        public void Create_KeepsTypeFolderWithOneCollection_AndReopens()
        {
            string basePath = NewFolder();

            LiteDbCache<Page>.Create(basePath).Set(new Page { Slug = "home", Title = "Home" });

            using (LiteDatabase db = OpenReadOnly(basePath, PageFolder))
            {
                Assert.Equal(new[] { "Page" }, db.GetCollectionNames());
            }
            // A second cache over the same folder finds the earlier page, so the data lives in the
            // file. The page has Id 1 because the first insert into a collection gets 1.
            Assert.Equal("Home", LiteDbCache<Page>.Create(basePath).Get(1).Title);
        }

        [Fact]
        public void Constructor_KeepsCacheUnderPrivateStoragePath()
        {
            string basePath = NewFolder();

            new LiteDbCache<Page>(new CmsApplicationInfo { PrivateStoragePath = basePath }).Set(new Page { Slug = "home" });

            Assert.True(File.Exists(Path.Combine(basePath, PageFolder, "cache.db")));
        }

        [Fact]
        public void Set_InsertsWithDatabaseId_UpdatesStored_AndReturnsStoredForm()
        {
            string basePath = NewFolder();
            LiteDbCache<Page> cache = LiteDbCache<Page>.Create(basePath);

            // A page given no Id gets 1 from the database, and Set returns it with that Id filled
            // in.
            Assert.Equal(1, cache.Set(new Page { Slug = "home", Title = "Home" }).Id);
            Page updated = cache.Set(new Page { Id = 1, Slug = "home", Title = "Home v2" });

            Assert.Equal("Home v2", updated.Title);
            Assert.Equal("Home v2", cache.Get(1).Title);
            // For ObjectId keys, Set fills in a new ObjectId instead of a number.
            Assert.NotNull(LiteDbCache<Draft>.Create(basePath).Set(new Draft()).Id);
        }

        [Fact]
        public void Get_ReturnsStoredOrNull()
        {
            LiteDbCache<Page> cache = LiteDbCache<Page>.Create(NewFolder());
            cache.Set(new Page { Slug = "about", Title = "About" });

            Assert.Equal("about", cache.Get(1).Slug);
            Assert.Null(cache.Get(2));
        }

        [Fact]
        public void Indexes_UniqueRefusesDuplicate_OtherKeepsBoth()
        {
            string basePath = NewFolder();
            LiteDbCache<Page> pages = LiteDbCache<Page>.Create(basePath);
            LiteDbCache<Note> notes = LiteDbCache<Note>.Create(basePath);

            pages.Set(new Page { Slug = "home" });
            // A second "home" breaks the unique Slug index, so the insert is refused.
            Assert.Throws<LiteException>(() => pages.Set(new Page { Slug = "home" }));
            notes.Set(new Note { Tag = "news" });
            notes.Set(new Note { Tag = "news" });

            Assert.NotNull(notes.Get(2));
            using (LiteDatabase db = OpenReadOnly(basePath, "QuaraNo_Cms_LiteDBCache_Tests_Note"))
            {
                // The $indexes system collection lists each index by name. It shows that Tag is
                // indexed, even though duplicates were accepted.
                Assert.Contains("Tag", db.GetCollection("$indexes").FindAll().Select(index => index["name"].AsString));
            }
        }

        [Fact]
        public void Set_RefusesNullAndTypeWithoutId()
        {
            Assert.Throws<NullReferenceException>(() => LiteDbCache<Page>.Create(NewFolder()).Set(null));
            // Assert.Throws matches the exact type, so the cache must throw a plain Exception, not
            // a subclass, for a type without Id.
            Assert.Throws<Exception>(() => LiteDbCache<NoId>.Create(NewFolder()).Set(new NoId()));
        }
    }
}
