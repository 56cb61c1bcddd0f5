/*
 * Stores two pages in a LiteDB-backed cache kept under the folder named by the first argument. It
 * then rewrites one page by passing its stored Id, and reads both pages back by Id.
 */
using System;
using QuaraNo.Cms.Common;
using QuaraNo.Cms.LiteDBCache;

namespace Example
{
    public class Page
    {
        public int Id { get; set; }

        [LiteDbIndex(Unique = true)]
        public string Slug { get; set; }

        public string Title { get; set; }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            // Runs without an argument fail here, because args[0] is read without a check.
            using var cache = new LiteDbCache<Page>(new CmsApplicationInfo { PrivateStoragePath = args[0] });

            Page home = cache.Set(new Page { Slug = "home", Title = "Home" });
            Page about = cache.Set(new Page { Slug = "about", Title = "About us" });
            Console.WriteLine($"stored: {home.Id} {home.Title}, {about.Id} {about.Title}");

            // Reusing home.Id makes this Set replace the stored page instead of adding a third
            // one, as the tests check.
            Page updated = cache.Set(new Page { Id = home.Id, Slug = "home", Title = "Welcome" });
            Console.WriteLine($"updated: {updated.Id} {updated.Title}");

            foreach (int id in new[] { home.Id, about.Id })
            {
                Page page = cache.Get(id);
                Console.WriteLine($"read {id}: /{page.Slug} {page.Title}");
            }
        }
    }
}
