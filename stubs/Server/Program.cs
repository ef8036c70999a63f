// Stand-in for the app's web servers: ASP.NET Core on 127.0.0.1 (port by --urls).
var app = Microsoft.AspNetCore.Builder.WebApplication.CreateBuilder(args).Build();
app.Run();
