// Stand-in for the two outside web services that Services/WebApiHelper.cs calls and that can't be
// reached here: the company-logo suggest (GetCompanyInfo: GET /v1/companies/suggest?query=NAME, a
// bare JSON array of {name, domain, logo}) and the UTC time (GetUtcTime: GET
// /api/timezone/Etc/UTC, the fields TimeZoneModel reads). The suggest answers the companies of
// companies.json beside it (made-up names and domains) whose name starts with the query, ignoring
// case, each with a logo address this program serves (/logo/DOMAIN, a blank PNG); the time route
// answers this machine's current UTC time. Listens on 127.0.0.1, port from --port N or
// OUTSIDESERVICES_PORT (default 5125); the app is pointed at it with
// CARDMANAGER_OUTSIDE_SERVICES_URL=http://127.0.0.1:5125.
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

var portArg = Array.IndexOf(args, "--port") is var pi && pi >= 0 && pi + 1 < args.Length ? args[pi + 1] : null;
var builder = WebApplication.CreateBuilder(args.Where((a, i) => i != pi && i != pi + 1 || pi < 0).ToArray());
var app = builder.Build();
app.Urls.Add($"http://127.0.0.1:{portArg ?? Environment.GetEnvironmentVariable("OUTSIDESERVICES_PORT") ?? "5125"}");

var companies = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "companies.json")))!.AsArray()
    .Select(c => (Name: (string)c["name"], Domain: (string)c["domain"])).ToList();

app.MapGet("/v1/companies/suggest", (HttpContext c, string query) =>
{
    var found = string.IsNullOrWhiteSpace(query) ? new JsonArray() : new JsonArray(companies
        .Where(co => co.Name.StartsWith(query.Trim(), StringComparison.OrdinalIgnoreCase))
        .Select(co => (JsonNode)new JsonObject
        {
            ["name"] = co.Name, ["domain"] = co.Domain,
            ["logo"] = $"{c.Request.Scheme}://{c.Request.Host}/logo/{Uri.EscapeDataString(co.Domain)}",
        }).ToArray());
    Console.WriteLine($"[outside] suggest '{query}': {found.Count}");
    return Results.Text(found.ToJsonString(), "application/json");
});

// A known company's logo: a blank (white) PNG of 128 by 128 pixels.
app.MapGet("/logo/{domain}", (string domain) =>
    companies.Any(co => co.Domain == domain) ? Results.Bytes(BlankPng(128), "image/png") : Results.NotFound());

app.MapGet("/api/timezone/Etc/UTC", (HttpContext c) =>
{
    var now = DateTimeOffset.UtcNow;
    var stamp = now.ToString("yyyy-MM-dd'T'HH:mm:ss.ffffff'+00:00'", CultureInfo.InvariantCulture);
    return Results.Text(new JsonObject
    {
        ["abbreviation"] = "UTC", ["client_ip"] = c.Connection.RemoteIpAddress?.ToString(),
        ["datetime"] = stamp, ["day_of_week"] = (int)now.DayOfWeek, ["day_of_year"] = now.DayOfYear,
        ["dst"] = false, ["dst_from"] = null, ["dst_offset"] = 0, ["dst_until"] = null, ["raw_offset"] = 0,
        ["timezone"] = "Etc/UTC", ["unixtime"] = now.ToUnixTimeSeconds(), ["utc_datetime"] = stamp,
        ["utc_offset"] = "+00:00", ["week_number"] = ISOWeek.GetWeekOfYear(now.UtcDateTime),
    }.ToJsonString(), "application/json");
});

app.Run();

// PNG: signature, IHDR (8-bit RGB), IDAT (zlib of rows, each filter byte 0 then white pixels), IEND.
static byte[] BlankPng(int size)
{
    var raw = new byte[size * (1 + 3 * size)];
    for (var i = 0; i < raw.Length; i++) raw[i] = (byte)(i % (1 + 3 * size) == 0 ? 0 : 255);
    using var idat = new MemoryStream();
    using (var z = new ZLibStream(idat, CompressionLevel.Optimal, true)) z.Write(raw);
    var header = new byte[13];
    BigEndian(header, 0, (uint)size);
    BigEndian(header, 4, (uint)size);
    header[8] = 8; header[9] = 2;
    using var png = new MemoryStream();
    png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
    Chunk(png, "IHDR", header);
    Chunk(png, "IDAT", idat.ToArray());
    Chunk(png, "IEND", Array.Empty<byte>());
    return png.ToArray();
}

static void Chunk(Stream png, string type, byte[] data)
{
    var bytes = new byte[12 + data.Length];
    BigEndian(bytes, 0, (uint)data.Length);
    for (var i = 0; i < 4; i++) bytes[4 + i] = (byte)type[i];
    data.CopyTo(bytes, 8);
    var crc = 0xFFFFFFFFu;
    foreach (var b in bytes.AsSpan(4, 4 + data.Length))
    {
        crc ^= b;
        for (var k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320u & (uint)-(int)(crc & 1));
    }
    BigEndian(bytes, 8 + data.Length, ~crc);
    png.Write(bytes);
}

static void BigEndian(byte[] to, int at, uint value)
{
    for (var i = 0; i < 4; i++) to[at + i] = (byte)(value >> (24 - 8 * i));
}
