using System;
using System.Linq;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using Microsoft.EntityFrameworkCore.Design.Internal;
using Microsoft.EntityFrameworkCore.Scaffolding;
using Microsoft.Extensions.DependencyInjection;
using NetTopologySuite.Geometries;
using Sap.Data.Hana;
using Sap.EntityFrameworkCore.Hana.Design.Internal;
using Xunit;

public class SpatialAndScaffoldingTests
{
    public class Place
    {
        public int Id { get; set; }
        public Point Location { get; set; }
        public LineString Route { get; set; }
        public Polygon Area { get; set; }
    }

    public class PlaceContext(string connectionString) : DbContext
    {
        public DbSet<Place> Places => Set<Place>();

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
            => optionsBuilder.UseHana(connectionString, x => x.UseNetTopologySuite());
    }

    [Fact]
    public void SavesAndReadsGeometries()
    {
        string cs = Db.NewDatabase();
        using (var conn = new HanaConnection(cs))
        {
            conn.Open();
            conn.Execute("CREATE TABLE \"Places\" (\"Id\" INTEGER PRIMARY KEY, \"Location\" ST_POINT, \"Route\" ST_GEOMETRY, \"Area\" ST_GEOMETRY)");
        }
        var factory = new GeometryFactory(new PrecisionModel(), 4326);
        using (var context = new PlaceContext(cs))
        {
            context.Places.Add(new Place
            {
                Location = factory.CreatePoint(new Coordinate(8.6, 49.3)),
                Route = factory.CreateLineString([new Coordinate(0, 0), new Coordinate(1, 2)]),
                Area = factory.CreatePolygon([new Coordinate(0, 0), new Coordinate(4, 0), new Coordinate(4, 4), new Coordinate(0, 0)]),
            });
            context.Places.Add(new Place());
            context.SaveChanges();
        }
        using (var context = new PlaceContext(cs))
        {
            Place place = context.Places.Single(p => p.Location != null);
            Assert.Equal(8.6, place.Location.X);
            Assert.Equal(4326, place.Location.SRID);
            Assert.Equal(2, place.Route.NumPoints);
            Assert.Equal(8, place.Area.Area);
            Assert.Null(context.Places.Single(p => p.Location == null).Route);
        }
    }

    public class WithNetTopologySuite : IDesignTimeServices
    {
        public void ConfigureDesignTimeServices(IServiceCollection services)
            => new HanaNetTopologySuiteDesignTimeServices().ConfigureDesignTimeServices(services);
    }

    static ScaffoldedModel Scaffold(string cs, Assembly startupAssembly)
    {
        var reporter = new OperationReporter(null);
        IServiceProvider services = new DesignTimeServicesBuilder(startupAssembly, startupAssembly, reporter, [])
            .Build("Sap.EntityFrameworkCore.Hana");
        return services.GetRequiredService<IReverseEngineerScaffolder>().ScaffoldModel(
            cs,
            new DatabaseModelFactoryOptions(),
            new ModelReverseEngineerOptions(),
            new ModelCodeGenerationOptions { ContextName = "ShopContext", ModelNamespace = "Shop", ContextNamespace = "Shop", Language = "C#" });
    }

    [Fact]
    public void ScaffoldsEntitiesAndAContextFromADatabase()
    {
        string cs = Db.NewDatabase();
        using (var conn = new HanaConnection(cs))
        {
            conn.Open();
            conn.Execute("CREATE TABLE CUSTOMER (ID INTEGER PRIMARY KEY, NAME NVARCHAR(40) NOT NULL, HOME ST_POINT)");
            conn.Execute("CREATE TABLE ORDERS (ID INTEGER PRIMARY KEY, CUSTOMER_ID INTEGER NOT NULL REFERENCES CUSTOMER(ID), TOTAL DECIMAL(10,2))");
        }

        ScaffoldedModel plain = Scaffold(cs, typeof(HanaConnection).Assembly);
        Assert.Contains("optionsBuilder.UseHana(\"" + cs + "\")", plain.ContextFile.Code);
        string customer = plain.AdditionalFiles.Single(f => f.Path == "Customer.cs").Code;
        Assert.Contains("public string Name { get; set; }", customer);
        Assert.DoesNotContain("Home", customer);
        Assert.Contains("public decimal? Total { get; set; }", plain.AdditionalFiles.Single(f => f.Path == "Order.cs").Code);
        Assert.Contains("entity.ToTable(\"CUSTOMER\", \"SYSTEM\")", plain.ContextFile.Code);
        Assert.Contains(".IsRequired()", plain.ContextFile.Code);

        ScaffoldedModel spatial = Scaffold(cs, typeof(WithNetTopologySuite).Assembly);
        Assert.Contains("x => x.UseNetTopologySuite()", spatial.ContextFile.Code);
        Assert.Contains("public Geometry Home { get; set; }", spatial.AdditionalFiles.Single(f => f.Path == "Customer.cs").Code);
    }
}
