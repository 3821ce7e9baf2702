// The web back end: its services, the LiveData engine and the web modules, on the server given in
// appsettings.json (ConnectionOptions; the server's contracts are on Port + 1).
using DataBaseStorage;
using DocumentStorage;
using FluentValidation;
using Grpc.Net.Client;
using LiveData.Engine.Extensions;
using LiveData.Engine.Models;
using Microsoft.AspNetCore.Authentication;
using ProtoBuf.Grpc.Client;
using Scada.Client;
using Scada.Contract;
using System.Text.Json.Serialization;
using Scada.Log;
using Scada.Web;
using Scada.Web.Extensions;
using Scada.Web.Filters;
using Scada.Web.Interfaces;
using Scada.Web.Services;
using ScadaWeb.Abstractions;

// This array fixes the web modules. Each module adds its services and its controller assembly in
// the first loop, and its pipeline setup after MapControllers.
IWebModule[] modules = [new PlateStatusSVG.WebModule.EntryModule(), new VideoProvider.WebModule.EntryModule()];

var builder = WebApplication.CreateBuilder(args);
var dirs = new WebDirs();
// WebDirs is set up before registration, because the log file path below is built from
// dirs.LogDir.
dirs.Init(AppContext.BaseDirectory);
var connection = builder.Configuration.GetSection("ConnectionOptions").Get<ConnectionOptions>();

// Most services are singletons shared by all requests. IUserContext and ILoginService are scoped,
// so each request gets its own.
builder.Services
    .AddSingleton(dirs)
    .AddSingleton<ILog>(new LogFile(Path.Combine(dirs.LogDir, "ScadaWeb.log")))
    .AddSingleton(connection)
    .AddSingleton<IWebContext, WebContext>()
    .AddSingleton<IWebInteraction, WebInteraction>()
    .AddSingleton(GrpcChannel.ForAddress($"http://{connection.Host}:{connection.Port + 1}").CreateGrpcService<IQueryContract>())
    .AddSingleton<IClientAccessor, ClientAccessor>()
    .AddSingleton<IAccessRightsControl, AccessRightsControl>()
    .AddSingleton<IViewLoader, ViewLoader>()
    .AddSingleton<IAuditLog, AuditLog>()
    .AddScoped<IUserContext, UserContext>()
    .AddSingleton(new StaticDataContext())
    .AddSingleton(new DocumentContext())
    .AddSingleton<UserService>()
    .AddSingleton<RoleService>()
    .AddSingleton<WebConfigService>()
    .AddSingleton<OneTimeSessionStore>()
    .AddSingleton<IJwtTokenService, JwtTokenService>()
    .AddScoped<ILoginService, LoginService>()
    .AddSingleton<IViewService, ViewService>()
    .AddSingleton<JsonDataDocumentService>()
    .AddSingleton<JsonSchemaDocumentService>()
    .AddHttpContextAccessor()
    .AddMemoryCache()
    .AddAutoMapper()
    .AddValidatorsFromAssemblyContaining<Program>()
    .AddLiveDataEngine(() => builder.Configuration.GetSection("LiveData").Get<LiveDataSettings>() ?? new LiveDataSettings())
    .AddSwaggerGen(o => o.ConfigureSettings())
    .AddProblemDetails()
    .AddAuthentication(TokenAuthenticationHandler.SchemeName)
    .AddScheme<AuthenticationSchemeOptions, TokenAuthenticationHandler>(TokenAuthenticationHandler.SchemeName, null);

// Figures of windows without data are NaN.
var mvc = builder.Services.AddControllers(o => o.Filters.Add<FluentValidationActionFilter>())
    .AddJsonOptions(o => o.JsonSerializerOptions.NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals)
    .AddApplicationPart(typeof(Setup).Assembly);
foreach (IWebModule module in modules)
{
    // Module services must be added before builder.Build, because the container is fixed once it
    // is built.
    module.ConfigureServices(builder.Services);
    // Adding the module's assembly as an application part lets MapControllers find that module's
    // controllers.
    mvc.AddApplicationPart(module.GetType().Assembly);
}

var app = builder.Build();
// A refused token refresh or logout is answered 401.
app.UseExceptionHandler(new ExceptionHandlerOptions { StatusCodeSelector = ex => ex is UnauthorizedAccessException ? 401 : 500 });
// Middleware runs in the order it is added. Authentication must come before authorization and the
// mapped controllers, because it sets the HttpContext.User that LoginService.LogoutAsync reads.
app.UseLiveDataEngine();
app.UseSwagger();
app.UseSwaggerUI();
app.UseAuthentication();
app.UseAuthorization();
app.MapControllers();
// Modules configure the pipeline after the app's own controllers are mapped.
foreach (IWebModule module in modules)
    module.Configure(app);
// Run blocks until the host shuts down.
app.Run();
