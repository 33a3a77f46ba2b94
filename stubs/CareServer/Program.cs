// Stand-in for the app's care server (GPSService/Service1.asmx) and its registration service
// (RegistrationService/Customer.asmx), which can't be had. Start:
//   dotnet run --project stubs/CareServer -- --urls http://127.0.0.1:5000 [--db PATH]
// --db names the SQLite file (default care.db in the working folder). A missing file is created
// from the SQL files beside the assembly: schema.sql, then schema.*.sql, then seed.sql, then seed.*.sql.
using CareServer;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
// Body-map photos arrive as hex inside the form body: several MB per request.
builder.WebHost.ConfigureKestrel(k => k.Limits.MaxRequestBodySize = 256L * 1024 * 1024);

string dbPath = Path.GetFullPath(builder.Configuration["db"] ?? "care.db");
if (!File.Exists(dbPath))
{
    Sql.Create(dbPath, AppContext.BaseDirectory);
}
string connection = Sql.ConnectionString(dbPath);

var app = builder.Build();
// Through the phone's proxy every request reaches this server, whatever host it names. As on a network,
// only this server's hosts answer: the care server's functions at its own address (--urls), the
// registration service at the host compiled into the app (import.xaml.cs). Any other host is
// unreachable, which a proxy answers with 502 Bad Gateway and the app takes as a failed call.
app.Use((context, next) =>
{
    string host = context.Request.Host.Value;
    bool served = context.Request.Path.StartsWithSegments("/RegistrationService")
        ? string.Equals(host, "ftp1.sytavan.example", StringComparison.OrdinalIgnoreCase)
        : app.Urls.Any(url => string.Equals(new Uri(url).Authority, host, StringComparison.OrdinalIgnoreCase));
    if (served)
    {
        return next(context);
    }
    context.Response.StatusCode = StatusCodes.Status502BadGateway;
    return Task.CompletedTask;
});
// Requests sent through a proxy arrive in absolute form (POST http://host/path): Kestrel routes them by path.
app.MapPost("/GPSService/Service1.asmx/{function}",
    (HttpContext context, string function) => Dispatcher.Handle(context, typeof(Functions), function, connection));
app.MapPost("/RegistrationService/Customer.asmx/{function}",
    (HttpContext context, string function) => Dispatcher.Handle(context, typeof(Registration), function, connection));
app.MapFallback(context => Dispatcher.Unknown(context, context.Request.Method + " " + context.Request.Path));
Console.WriteLine($"CareServer database: {dbPath}");
app.Run();
