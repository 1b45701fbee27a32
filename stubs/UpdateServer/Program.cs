// Stand-in for the update service, which can't be had here: answers each call of the client's
// API from a data folder, read again on each request. The folder holds catalog.json (products,
// channels and versions) and one folder of files for each version, named by its id; adding a
// version releases an update. Start: dotnet run -- --urls http://127.0.0.1:5080 --data FOLDER
using System.IO.Compression;
using System.Text.Json.Nodes;

var app = WebApplication.CreateBuilder(args).Build();
string data = app.Configuration["data"] ?? Path.Combine(app.Environment.ContentRootPath, "sample");

JsonArray List(string name) => JsonNode.Parse(File.ReadAllText(Path.Combine(data, "catalog.json")))![name]!.AsArray();
Guid Id(JsonNode? node, string key) => Guid.Parse((string)node![key]!);
JsonNode? Find(string list, string key, Guid id) => List(list).FirstOrDefault(x => Id(x, key) == id);
IResult Answer(JsonNode? node) => node == null ? Results.NotFound() : Results.Json(node);

// A channel's current version is its highest version number.
JsonNode? Current(Guid channelId) => List("versions").Where(x => Id(x, "channelId") == channelId)
    .MaxBy(x => Version.Parse(((string)x!["productVersionNumber"]!).Split('-', '+')[0]));

app.MapGet("/products/{id:guid}", (Guid id) => Answer(Find("products", "productId", id)));
app.MapGet("/products/{id:guid}/channels/{channelId:guid}/current", (Guid id, Guid channelId) =>
    Answer(Find("channels", "channelId", channelId) is JsonNode chan && Id(chan, "productId") == id ? Current(channelId) : null));
app.MapGet("/channels/{id:guid}", (Guid id) => Answer(Find("channels", "channelId", id)));
app.MapGet("/versions/{id:guid}", (Guid id) => Answer(Find("versions", "productVersionId", id)));
app.MapGet("/versions/{id:guid}/files", (Guid id) =>
{
    string folder = Path.Combine(data, id.ToString());
    if (Find("versions", "productVersionId", id) == null || !Directory.Exists(folder)) return Results.NotFound();
    using MemoryStream zip = new();
    ZipFile.CreateFromDirectory(folder, zip);
    return Results.File(zip.ToArray(), "application/zip");
});
app.MapPost("/updates/check", (JsonObject request) =>
{
    JsonNode? current = Current(Id(request, "channelId"));
    return current == null ? Results.NotFound() : Results.Json(new { newVersion = Id(current, "productVersionId") != Id(request, "currentVersionId") });
});

app.Run();
