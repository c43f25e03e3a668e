using System;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Sap.Data.Hana;
using Xunit;

public class EntityFrameworkTests
{
    public class Blog
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool IsActive { get; set; }
        public int Rating { get; set; }
    }

    public class BlogContext(string connectionString) : DbContext
    {
        public DbSet<Blog> Blogs => Set<Blog>();

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
            => optionsBuilder.UseHana(connectionString);
    }

    static string CreateDatabase()
    {
        string cs = Db.NewDatabase();
        using (var conn = new HanaConnection(cs))
        {
            conn.Open();
            conn.Execute("CREATE TABLE \"Blogs\" (\"Id\" INTEGER PRIMARY KEY, \"Name\" NVARCHAR(50), \"IsActive\" BOOLEAN NOT NULL, \"Rating\" INTEGER NOT NULL)");
        }
        using (var context = new BlogContext(cs))
        {
            context.Blogs.AddRange(
                new Blog { Name = "alpha", IsActive = true, Rating = 3 },
                new Blog { Name = "beta", IsActive = false, Rating = 5 },
                new Blog { Name = "gamma", IsActive = true, Rating = 1 });
            Assert.Equal(3, context.SaveChanges());
        }
        return cs;
    }

    [Fact]
    public void RunsLinqQueriesThroughTheProvidersQueryClasses()
    {
        using var context = new BlogContext(CreateDatabase());
        Assert.Equal(new[] { "alpha", "gamma" }, context.Blogs.Where(b => b.IsActive).OrderBy(b => b.Id).Select(b => b.Name).ToArray());
        Assert.Equal(new[] { "beta" }, context.Blogs.Where(b => !b.IsActive).Select(b => b.Name).ToArray());
        Assert.Equal(new[] { "beta", "gamma" }, context.Blogs.OrderBy(b => b.Name).Skip(1).Select(b => b.Name).ToArray());
        Assert.Equal(new[] { "beta" }, context.Blogs.OrderBy(b => b.Name).Skip(1).Take(1).Select(b => b.Name).ToArray());
        Assert.Equal(new[] { "alpha", "gamma" }, context.Blogs.Where(b => b.Name.Length == 5).OrderBy(b => b.Name).Select(b => b.Name).ToArray());
        Assert.True(context.Blogs.Any(b => b.Rating > 4));
        Assert.False(context.Blogs.Any(b => b.Rating > 10));
        Assert.True(context.Blogs.All(b => b.Rating > 0));
        Assert.False(context.Blogs.All(b => b.IsActive));
        Assert.Equal(3, context.Blogs.Where(b => b.IsActive).Select(b => b.Id).Union(context.Blogs.Where(b => b.Rating > 2).Select(b => b.Id)).Count());
        Assert.Equal(4, context.Blogs.Where(b => b.IsActive).Select(b => b.Id).Concat(context.Blogs.Where(b => b.Rating > 2).Select(b => b.Id)).Count());
        Assert.Equal(new[] { 3 }, context.Blogs.Where(b => b.IsActive).Select(b => b.Id).Except(context.Blogs.Where(b => b.Rating > 2).Select(b => b.Id)).ToArray());
        Assert.Equal("alpha", context.Blogs.OrderBy(b => b.Id).First().Name);
        Assert.Equal("beta", context.Blogs.Single(b => b.Rating == 5).Name);
        Assert.Throws<InvalidOperationException>(() => context.Blogs.Single(b => b.Rating > 1));

        string minimum = "b";
        string query = context.Blogs.Where(b => string.Compare(b.Name, minimum) > 0 && b.IsActive).ToQueryString();
        Assert.StartsWith(".param set minimum 'b'", query);
        Assert.Contains("WHERE", query);
        Assert.Contains(":minimum", query);
    }

    [Fact]
    public void SavesInsertsWithIdentitiesUpdatesAndDeletes()
    {
        string cs = CreateDatabase();
        int id;
        using (var context = new BlogContext(cs))
        {
            var blog = new Blog { Name = "delta", IsActive = true, Rating = 2 };
            context.Blogs.Add(blog);
            context.SaveChanges();
            id = blog.Id;
            Assert.Equal(4, id);

            blog.Rating = 9;
            context.Blogs.Remove(context.Blogs.Single(b => b.Name == "beta"));
            Assert.Equal(2, context.SaveChanges());
        }
        using (var context = new BlogContext(cs))
        {
            Assert.Equal(9, context.Blogs.Single(b => b.Id == id).Rating);
            Assert.Equal(3, context.Blogs.Count());

            // A row that changed under the context is a concurrency failure.
            var blog = context.Blogs.Single(b => b.Id == id);
            using (var conn = new HanaConnection(cs))
            {
                conn.Open();
                conn.Execute("DELETE FROM \"Blogs\" WHERE \"Id\" = 4");
            }
            blog.Rating = 1;
            Assert.Throws<DbUpdateConcurrencyException>(() => context.SaveChanges());
        }
    }
}
