using Microsoft.EntityFrameworkCore;
using Sap.Data.Hana;

// A DbContext on the provider: adds products, queries them and changes one. The connection
// string may be given as the first argument.
string connectionString = args.Length > 0 ? args[0]
    : "Server=localhost:30015;Database=EFEXAMPLE;UserName=SYSTEM;Password=manager";

using (var conn = new HanaConnection(connectionString))
{
    conn.Open();
    try
    {
        new HanaCommand("DROP TABLE \"Products\"", conn).ExecuteNonQuery();
    }
    catch (HanaException e) when (e.NativeError == 259)
    {
        // No table yet: the first run.
    }
    new HanaCommand("CREATE TABLE \"Products\" (\"Id\" INTEGER PRIMARY KEY, \"Name\" NVARCHAR(40) NOT NULL, " +
                    "\"Price\" DECIMAL(8,2) NOT NULL, \"InStock\" BOOLEAN NOT NULL)", conn).ExecuteNonQuery();
}

using (var shop = new Shop(connectionString))
{
    shop.Products.AddRange(
        new Product { Name = "tea", Price = 3.50m, InStock = true },
        new Product { Name = "coffee", Price = 7.25m, InStock = true },
        new Product { Name = "cocoa", Price = 4.10m, InStock = false });
    shop.SaveChanges();

    var cheap = shop.Products.Where(p => p.InStock && p.Price < 5m).OrderBy(p => p.Name);
    Console.WriteLine(cheap.ToQueryString());
    foreach (var product in cheap)
    {
        Console.WriteLine($"{product.Id} {product.Name} {product.Price}");
    }

    shop.Products.Single(p => p.Name == "cocoa").InStock = true;
    shop.SaveChanges();
    Console.WriteLine($"in stock: {shop.Products.Count(p => p.InStock)}");
}

class Product
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    public decimal Price { get; set; }
    public bool InStock { get; set; }
}

class Shop(string connectionString) : DbContext
{
    public DbSet<Product> Products => Set<Product>();

    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        => optionsBuilder.UseHana(connectionString);
}
