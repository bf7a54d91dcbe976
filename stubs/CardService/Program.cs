// Stand-in for the app's own web API (api.cardservice.example, not served here): the routes of
// Services/WebApiHelper.cs that the app's jobs call, each reply in the ResponseModel envelope
// {Success, ResultMessage, Content}. It keeps what it is sent per profile (the bearer token's
// subject) and answers card rules and card URLs from data.json. Listens on 127.0.0.1, port from
// --port N or CARDSERVICE_PORT (or ASP.NET's --urls); CARDSERVICE_STORE names an optional JSON file
// that holds what it keeps across runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

var portArg = Array.IndexOf(args, "--port") is var pi && pi >= 0 && pi + 1 < args.Length ? args[pi + 1] : null;
var builder = WebApplication.CreateBuilder(args.Where((a, i) => i != pi && i != pi + 1 || pi < 0).ToArray());
var app = builder.Build();
var port = portArg ?? Environment.GetEnvironmentVariable("CARDSERVICE_PORT");
if (port != null || string.IsNullOrEmpty(builder.Configuration["urls"]))
    app.Urls.Add($"http://127.0.0.1:{port ?? "5123"}");

var data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")))!.AsObject();
var storePath = Environment.GetEnvironmentVariable("CARDSERVICE_STORE");
var store = storePath != null && File.Exists(storePath) ? JsonNode.Parse(File.ReadAllText(storePath))!.AsObject() : new JsonObject();
foreach (var k in new[] { "Profiles", "Logs", "Feedback" })
    store[k] ??= k == "Profiles" ? new JsonObject() : new JsonArray();
var gate = new object();

// Kinds a profile keeps: key property, server id property, result names for add/update and not found.
var kinds = new Dictionary<string, (string Key, string ServerId, string Added, string Updated, string NotFound, string ResultProp)>
{
    ["CardModels"] = ("CardGuidDevice", "CardIdServer", "CardWasAdded", "CardWasUpdated", "CardNotFoundInProfile", "Card"),
    ["CardTypes"] = ("CardTypeGuid", "CardTypeIdServer", "AddSuccess", "UpdateSuccess", "IdNotFound", "CardType"),
    ["CardsMerchantInfo"] = ("CardMerchantInfoGuid", null, "AddSuccess", "UpdateSuccess", "IdNotFound", "Card"),
};

IResult Reply(bool success, string message, JsonNode content, int status = 200) =>
    Results.Text(new JsonObject { ["Success"] = success, ["ResultMessage"] = message, ["Content"] = content }.ToJsonString(),
        "application/json", Encoding.UTF8, status);

void Save()
{
    if (storePath != null) File.WriteAllText(storePath, store.ToJsonString());
}

string Profile(HttpContext c)
{
    var h = c.Request.Headers.Authorization.ToString();
    if (!h.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)) return null;
    var token = h[7..].Trim();
    if (token.Length == 0) return null;
    var parts = token.Split('.');
    if (parts.Length == 3)
    {
        try
        {
            var b64 = parts[1].Replace('-', '+').Replace('_', '/');
            var sub = JsonNode.Parse(Convert.FromBase64String(b64.PadRight(b64.Length + (4 - b64.Length % 4) % 4, '=')))?["sub"]?.GetValue<string>();
            if (!string.IsNullOrEmpty(sub)) return sub;
        }
        catch (Exception) { }
    }
    return token;
}

bool HasApiKey(HttpContext c) => !string.IsNullOrWhiteSpace(c.Request.Headers["apiKey"].ToString());

async Task<JsonNode> Body(HttpContext c)
{
    try { return JsonNode.Parse(await new StreamReader(c.Request.Body).ReadToEndAsync()); }
    catch (JsonException) { return null; }
}

JsonObject ProfileData(string profile)
{
    var profiles = store["Profiles"]!.AsObject();
    if (profiles[profile] is not JsonObject p)
        profiles[profile] = p = new JsonObject { ["CardModels"] = new JsonObject(), ["CardsMerchantInfo"] = new JsonObject(), ["CardTypes"] = new JsonObject() };
    return p;
}

IResult Unauthorized() => Reply(false, "SignInNoLongerValid", null, 401);

// Keeps a posted log or feedback entry, with the profile it came from when there is one.
void MapKeep(string route, string list, bool bearer) => app.MapPost(route, async (HttpContext c) =>
{
    var profile = Profile(c);
    if (bearer ? profile == null : !HasApiKey(c)) return bearer ? Unauthorized() : Reply(false, "Unauthorized", null, 401);
    if (await Body(c) is not JsonObject body) return Reply(false, "InputNotValid", null, 400);
    lock (gate)
    {
        store[list]!.AsArray().Add(new JsonObject { ["Profile"] = profile, ["Received"] = DateTime.UtcNow, ["Model"] = body });
        Save();
    }
    return Reply(true, "AddSuccess", "");
});

MapKeep("/api/cmsql/PostLog", "Logs", true);
MapKeep("/api/CmSql/PostFeedbackAuth", "Feedback", true);
MapKeep("/api/CmSql/PostFeedback", "Feedback", false);

void MapAddUpdate(string route, string kind) => app.MapPost(route, async (HttpContext c) =>
{
    var profile = Profile(c);
    if (profile == null) return Unauthorized();
    var k = kinds[kind];
    if (await Body(c) is not JsonObject body || body[k.Key]?.GetValueKind() != JsonValueKind.String)
        return Reply(false, "InputNotValid", null, 400);
    lock (gate)
    {
        var items = ProfileData(profile)[kind]!.AsObject();
        var id = body[k.Key]!.GetValue<string>().ToLowerInvariant();
        var old = items[id];
        if (k.ServerId != null)
            body[k.ServerId] = old?[k.ServerId]?.DeepClone() ?? (store["NextId"] = (store["NextId"]?.GetValue<int>() ?? 0) + 1).DeepClone();
        items[id] = body;
        Save();
        return Reply(true, old == null ? k.Added : k.Updated,
            new JsonObject { [k.ResultProp] = body.DeepClone(), ["UpdateResult"] = old == null ? k.Added : k.Updated });
    }
});

void MapDelete(string route, string kind) => app.MapPost(route, async (HttpContext c) =>
{
    var profile = Profile(c);
    if (profile == null) return Unauthorized();
    var k = kinds[kind];
    if (await Body(c) is not JsonObject body || body[k.Key]?.GetValueKind() != JsonValueKind.String)
        return Reply(false, k.NotFound, null);
    lock (gate)
    {
        if (!ProfileData(profile)[kind]!.AsObject().Remove(body[k.Key]!.GetValue<string>().ToLowerInvariant()))
            return Reply(false, k.NotFound, null);
        Save();
        return Reply(true, "DeleteSuccess", "");
    }
});

MapAddUpdate("/api/Card/AddUpdateCardInProfile", "CardModels");
MapAddUpdate("/api/CardType/AddUpdateCardTypeInProfile", "CardTypes");
MapAddUpdate("/api/CardMerchant/AddUpdateCardMerchantInfoInProfile", "CardsMerchantInfo");
MapDelete("/api/Card/DeleteCardFromProfile", "CardModels");
MapDelete("/api/CardType/DeleteCardTypeFromProfile", "CardTypes");
MapDelete("/api/CardMerchant/DeleteCardMerchantInfoFromProfile", "CardsMerchantInfo");

app.MapGet("/api/Card/GetAllCardDataForProfile", (HttpContext c) =>
{
    var profile = Profile(c);
    if (profile == null) return Unauthorized();
    lock (gate)
    {
        var p = ProfileData(profile);
        var group = new JsonObject();
        foreach (var kind in kinds.Keys)
            group[kind] = new JsonArray(p[kind]!.AsObject().Select(x => x.Value!.DeepClone()).ToArray());
        return Reply(true, "", group);
    }
});

// Rules for each requested merchant (by MerchantId, else by name) and card type.
app.MapPost("/api/Analytics/GetCardRules", async (HttpContext c) =>
{
    if (!HasApiKey(c)) return Reply(false, "Unauthorized", null, 401);
    if (await Body(c) is not JsonArray asks) return Reply(false, "InputNotValid", null, 400);
    var merchants = data["Merchants"]!.AsArray();
    var rules = new List<JsonNode>();
    foreach (var ask in asks.OfType<JsonObject>())
    {
        var id = ask["MerchantId"]?.GetValue<int>() is int i && i != 0 ? i
            : merchants.FirstOrDefault(m => string.Equals(m!["Merchant"]!.GetValue<string>(), ask["Merchant"]?.GetValue<string>()?.Trim(), StringComparison.OrdinalIgnoreCase))?["MerchantId"]?.GetValue<int>();
        var type = ask["CardTypeId"]?.GetValue<int>() ?? 0;
        rules.AddRange(data["CardRules"]!.AsArray().Where(r => r!["MerchantId"]!.GetValue<int>() == id && r["CardTypeId"]!.GetValue<int>() == type
            && !rules.Contains(r)).ToList());
    }
    return Reply(true, "", new JsonArray(rules.Select(r => r.DeepClone()).ToArray()));
});

app.MapGet("/api/Card/GetCardUrlsAll", (HttpContext c) => !HasApiKey(c) ? Reply(false, "Unauthorized", null, 401)
    : Reply(true, "", new JsonObject { ["CardUrls"] = data["CardUrls"]!.DeepClone(), ["MerchanIdGroupIds"] = data["MerchanIdGroupIds"]!.DeepClone() }));

app.Run();
