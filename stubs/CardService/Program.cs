// Stand-in for the app's own web API (api.cardservice.example, not served here): the routes of
// Services/WebApiHelper.cs that the app's jobs call, each reply in the ResponseModel envelope
// {Success, ResultMessage, Content}. It keeps what it is sent per profile (the bearer token's
// subject), answers card rules and card URLs from data.json and builds wallet passes (the passkit
// route, at the end). Listens on 127.0.0.1, port from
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

// Builds a pass file from the card it is sent, in the plainest working form of the wallet's pass
// format: a zip holding pass.json (the card's fields, barcode and colours), the card's images and
// manifest.json (each file's SHA-1). A real pass also carries a signature made with the maker's pass
// certificate, which a stand-in can't have, so none is added. Merchant locations go into the pass from
// the merchant info sent (the manual ones, else with auto the known ones); none are looked up.
app.MapPost("/api/passkit/CreateNewPass/{auto}/{manual}/{passType}", async (HttpContext c, bool auto, bool manual, int passType) =>
{
    if (!HasApiKey(c)) return Reply(false, "Unauthorized", null, 401);
    if (await Body(c) is not JsonObject body || body["Passes"]?[0] is not JsonObject card) return Reply(false, "InputNotValid", null, 400);
    string Text(string key) => card[key]?.GetValueKind() == JsonValueKind.String ? card[key]!.GetValue<string>() : null;
    var merchant = Text("Merchant") ?? "Card";
    var pass = new JsonObject
    {
        ["formatVersion"] = 1, ["passTypeIdentifier"] = "pass.cardservice.standin", ["teamIdentifier"] = "STANDIN",
        ["serialNumber"] = Text("CardGuidDevice") ?? Guid.NewGuid().ToString(), ["organizationName"] = Text("OrganizationName") ?? merchant,
        ["description"] = Text("Description") ?? merchant, ["logoText"] = Text("LogoText") ?? merchant,
    };
    foreach (var (from, to) in new[] { ("ForegroundColor", "foregroundColor"), ("BackgroundColor", "backgroundColor"), ("LabelColor", "labelColor") })
        if (Text(from) is string hex && hex.TrimStart('#').Length == 6 && int.TryParse(hex.TrimStart('#'), System.Globalization.NumberStyles.HexNumber, null, out var rgb))
            pass[to] = $"rgb({rgb >> 16},{(rgb >> 8) & 255},{rgb & 255})";
    if (Text("ExpirationDate") is string expires && DateTimeOffset.TryParse(expires, out var expiry))
        pass["expirationDate"] = expiry.ToString("yyyy-MM-ddTHH:mm:sszzz");

    var fields = new JsonObject();
    foreach (var kind in new[] { "header", "primary", "secondary", "auxiliary", "back" })
        fields[kind + "Fields"] = new JsonArray((card[char.ToUpper(kind[0]) + kind[1..] + "Fields"] as JsonArray ?? new JsonArray()).OfType<JsonObject>()
            .Select(f => (JsonNode)new JsonObject { ["key"] = f["Key"]?.DeepClone(), ["label"] = f["Label"]?.DeepClone(), ["value"] = f["AttributedValue"]?.DeepClone() ?? "" }).ToArray());
    if (Text("Balance") is string balance && balance.Length > 0)
        fields["primaryFields"]!.AsArray().Add(new JsonObject { ["key"] = "balance", ["label"] = "Balance", ["value"] = balance });
    if (Text("CardNumber") is string number && number.Length > 0)
        fields["secondaryFields"]!.AsArray().Add(new JsonObject { ["key"] = "number", ["label"] = "Number", ["value"] = number });
    if (passType == 4) fields["transitType"] = "PKTransitTypeGeneric";
    pass[passType switch { 3 => "coupon", 4 => "boardingPass", 5 => "eventTicket", 6 or 7 => "generic", _ => "storeCard" }] = fields;

    // The card's barcodes, else its number in its own format (ZXing's numbers; a format the wallet lacks shows as Code 128).
    var sent = (card["Barcodes"] as JsonArray ?? new JsonArray()).OfType<JsonObject>()
        .Select(b => (Format: "PKBarcodeFormat" + (b["Type"]?.GetValue<int>() switch { 1 => "QR", 2 => "PDF417", 3 => "Aztec", _ => "Code128" }), Message: b["Message"]?.GetValue<string>()))
        .Where(b => !string.IsNullOrEmpty(b.Message)).ToList();
    if (sent.Count == 0 && Text("CardNumber") is string code && code.Length > 0)
        sent.Add(("PKBarcodeFormat" + ((int?)card["BarcodeFormat"] switch { 1 => "Aztec", 1024 => "PDF417", 2048 => "QR", _ => "Code128" }), code));
    var barcodes = new JsonArray(sent.Select(b => (JsonNode)new JsonObject { ["format"] = b.Format, ["message"] = b.Message, ["messageEncoding"] = "iso-8859-1" }).ToArray());
    if (barcodes.Count > 0)
    {
        pass["barcodes"] = barcodes;
        pass["barcode"] = barcodes[0]!.DeepClone();
    }

    var info = body["CardsMerchantInfo"]?[0];
    var locationsJson = manual ? info?["MerchantLocationsManual"] : auto ? info?["MerchantLocations"] : null;
    JsonArray places = null;
    try { places = locationsJson?.GetValueKind() == JsonValueKind.String ? JsonNode.Parse(locationsJson.GetValue<string>()) as JsonArray : null; }
    catch (JsonException) { }
    var locations = new JsonArray((places ?? new JsonArray()).OfType<JsonObject>().Where(l => l["Latitude"] != null && l["Longitude"] != null)
        .Select(l => (JsonNode)new JsonObject { ["latitude"] = l["Latitude"]!.DeepClone(), ["longitude"] = l["Longitude"]!.DeepClone() }).ToArray());
    if (locations.Count > 0) pass["locations"] = locations;

    var files = new Dictionary<string, byte[]> { ["pass.json"] = Encoding.UTF8.GetBytes(pass.ToJsonString()) };
    foreach (var image in new[] { "Icon", "Logo", "Strip", "Thumbnail", "Footer" })
        if (Text(image) is string b64 && b64.Length > 0)
            files[image.ToLowerInvariant() + ".png"] = Convert.FromBase64String(b64);
    var manifest = new JsonObject();
    foreach (var f in files) manifest[f.Key] = Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(f.Value)).ToLowerInvariant();
    files["manifest.json"] = Encoding.UTF8.GetBytes(manifest.ToJsonString());
    var zip = new MemoryStream();
    using (var archive = new System.IO.Compression.ZipArchive(zip, System.IO.Compression.ZipArchiveMode.Create, true))
        foreach (var f in files)
            using (var entry = archive.CreateEntry(f.Key).Open())
                entry.Write(f.Value);
    return Reply(true, "", new JsonObject
    {
        ["GeneratedPass"] = Convert.ToBase64String(zip.ToArray()), ["MerchantLocations"] = null,
        ["MerchantLocationsUpdated"] = false, ["MerchantLocationsFound"] = auto && locations.Count > 0,
    });
});

app.Run();
