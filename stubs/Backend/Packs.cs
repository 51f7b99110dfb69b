// Stand-in for the app's servers: the package endpoints (languages, curated packs, bouquets, broadcasters,
// a-la-carte channels, the subscriber's packs and subscriptions, MY FTA choices, unsubscribing).
using System.Globalization;
using System.Text.Json.Nodes;

namespace Talvitec.Backend;

public partial class Api
{
    string method;

    #region Builders
    string GenreName(int id) => (string)db.genres.FirstOrDefault(g => (int)g["id"] == id)?["name"] ?? "Others";
    string LangName(int id) => (string)db.languages.FirstOrDefault(g => (int)g["id"] == id)?["name"] ?? "All languages";
    string NetworkName(int id) => (string)db.networks.FirstOrDefault(g => (int)g["id"] == id)?["name"] ?? "Talvitec";
    IEnumerable<Item> ChannelsOf(Item p) => p.channels.Select(db.Find).Where(c => c != null);
    bool Match(Item i) => i.name.Contains(F("searchkey").Trim(), StringComparison.OrdinalIgnoreCase);

    /// <summary>A channel logo's address: the app shows only absolute http(s) logos (ChannelDetail).</summary>
    static string Logo(Item c) => "http://api.dthprovider.example/logos/" + c.logo;

    JsonObject Channel(Item c, string status = "1", string poid = null) => new()
    {
        ["ChannelId"] = c.id, ["ChannelName"] = c.name, ["ChannelLogo"] = Logo(c), ["ChannelLogoURL"] = Logo(c),
        ["Poid"] = poid ?? c.poid, ["ChannelSelectStatus"] = status, ["ChannelPrice"] = c.price,
    };

    JsonArray Genres(IEnumerable<Item> channels, Func<Item, JsonObject> f) => Arr(channels.GroupBy(c => c.genre).OrderBy(g => g.Key),
        g => new JsonObject { ["GenreId"] = g.Key, ["GenreName"] = GenreName(g.Key), ["Channels"] = Arr(g, f) });

    JsonArray PriceList(Item p) => Arr(db.months, m => new JsonObject
    {
        ["PackageId"] = p.id, ["PriceDescription"] = Months(m), ["PackagePrice"] = p.price * m,
        ["PackageTotalPrice"] = db.WithGst(p.price * m), ["Poid"] = $"{p.poid}-{m}",
    });

    /// <summary>Entries name|start|end|flag, comma separated: the login's CUST_ACCOUNT_ADDON, which the app sends
    /// back (with its plan in front for the current subscription).</summary>
    static List<string[]> Entries(string text) => text.Split(',', StringSplitOptions.RemoveEmptyEntries)
        .Select(e => e.Split('|')).Where(p => p[0].Trim() != "").ToList();

    static string DateOf(string text) =>
        DateTime.TryParseExact(text?.Trim(), "d/M/yyyy", Store.Inv, DateTimeStyles.None, out var d) || DateTime.TryParse(text, Store.Inv, DateTimeStyles.None, out d) ? Dmy(d) : "";

    /// <summary>The item's entries in a subscription string, as packsnameslist rows (with the item's cycles).</summary>
    static JsonArray NamesList(Item item, string subscribed) => Arr(Entries(subscribed).Where(e => string.Equals(e[0].Trim(), item.name, StringComparison.OrdinalIgnoreCase)),
        e => new JsonObject { ["PackageName"] = item.name, ["startdate"] = DateOf(e.ElementAtOrDefault(1)), ["Enddate"] = DateOf(e.ElementAtOrDefault(2)), ["Flag"] = e.ElementAtOrDefault(3) ?? "0", ["Cycle"] = Arr(item.cycles, c => c) });

    JsonObject Curated(Item p, string subscribed) => new()
    {
        ["PackageId"] = p.id.ToString(), ["PackageName"] = p.name, ["Poid"] = p.poid, ["SMSCode"] = p.sms, ["ChannelCount"] = p.channels.Count,
        ["Price"] = (long)Math.Round(p.price), ["Packprice"] = p.price, ["Month"] = "1 month", ["ImagePath"] = p.logo,
        ["PlanLanguageAndType"] = $"{LangName(p.lang)}, {p.HDorSD}", ["ProductTypeName"] = p.HDorSD, ["listprice"] = PriceList(p),
        ["PacksNamesList"] = NamesList(p, subscribed),
    };

    JsonObject Addon(Item b, string subscribed) => new()
    {
        ["PackageId"] = b.id, ["PackageName"] = b.name, ["Poid"] = b.poid, ["PackageSmsCode"] = b.sms, ["PackageNewPrice"] = b.price,
        ["PackageExistPrice"] = b.price, ["baseprice"] = Money(b.price), ["AddonChannelCount"] = b.channels.Count, ["HDorSD"] = b.HDorSD,
        ["Cycle"] = Arr(b.cycles, c => c), ["Genres"] = Genres(ChannelsOf(b), c => Channel(c)), ["PacksNamesList"] = NamesList(b, subscribed),
        ["NetworkName"] = NetworkName(b.network),
    };

    JsonObject NetworkPack(Item b, string subscribed) => new()
    {
        ["PackageID"] = b.id, ["PackageId"] = b.id.ToString(), ["PackageName"] = b.name, ["Price"] = b.price, ["baseprice"] = Money(b.price),
        ["SMSCode"] = b.sms, ["NoofchannelCount"] = b.channels.Count, ["ChannelCount"] = b.channels.Count.ToString(), ["NetworkID"] = b.network,
        ["NetworkName"] = NetworkName(b.network), ["Poid"] = b.poid, ["HDorSD"] = b.HDorSD, ["Cycle"] = Arr(b.cycles, c => c),
        ["packsnameslist"] = NamesList(b, subscribed),
    };

    JsonObject AlacarteChannel(Item c, string subscribed) => new()
    {
        ["ChannelId"] = c.id.ToString(), ["ChannelName"] = c.name, ["name"] = c.name, ["ChannelLogo"] = Logo(c), ["sms_code"] = c.sms,
        ["Poid"] = c.poid, ["ChannelPrice"] = c.price, ["baseprice"] = Money(c.price), ["HDorSD"] = c.HDorSD, ["Cycle"] = Arr(c.cycles, x => x),
        ["PacksNamesList"] = NamesList(c, subscribed),
    };

    /// <summary>A failure that still carries the (empty) list key: the app then says "not available".</summary>
    static JsonObject NoneFound(string key) => new() { ["Response"] = "Failure", [key] = new JsonArray(), ["data"] = new JsonArray(new JsonObject { ["Status"] = "No packs found" }) };
    #endregion

    #region Catalogue
    JsonNode Languages() => Ok(Arr(db.languages, l => new JsonObject { ["ILANGUAGEID"] = l["id"].DeepClone(), ["VLANGUAGENAME"] = l["name"].DeepClone(), ["VLanguageImage"] = l["image"].DeepClone() }));

    JsonNode Products() => Ok(Arr(db.products, p => new JsonObject { ["IPRODUCTID"] = p["id"].DeepClone(), ["DPRODUCTNAME"] = p["name"].DeepClone(), ["DPRODUCTCOST"] = p["cost"].DeepClone(), ["DPRODUCTDESCRIPTION"] = p["desc"].DeepClone() }));

    IEnumerable<Item> CuratedPacks() => db.packs.Where(p => (p.lang == 0 || p.lang.ToString() == F("languageId")) && p.product.ToString() == F("productId") && Match(p));

    JsonNode PackDetail()
    {
        var packs = CuratedPacks().ToList();
        return packs.Any() ? Ok(Arr(packs, p => Curated(p, "")), "packdetails", "Success", "Responce")
            : new JsonObject { ["Responce"] = "Failure", ["data"] = new JsonArray(new JsonObject { ["Status"] = "No packs found" }) };
    }

    /// <summary>currentSubscription = plan|expiry|expiry marks the subscriber's plan.</summary>
    JsonNode PackDetailSearch()
    {
        var cur = F("currentSubscription").Split('|');
        string subscribed = $"{cur[0]}||{cur.ElementAtOrDefault(1)}|0";
        var packs = CuratedPacks().ToList();
        return packs.Any() ? Ok(Arr(packs, p => Curated(p, subscribed)), "packsearchdetails") : Fail("No packs found");
    }

    JsonNode ChannelDetail()
    {
        if (!int.TryParse(F("packageid"), out var id) || db.Find(id) is not { } p || p.kind == "channel")
            return Fail("Pack not found");
        return Ok(new JsonArray(new JsonObject
        {
            ["PackageId"] = p.id, ["PackageName"] = p.name, ["PackageNewPrice"] = p.price, ["PackageExistPrice"] = p.price,
            ["OverAllChannelCount"] = p.channels.Count, ["Genres"] = Genres(ChannelsOf(p), c => Channel(c)),
        }), "GetchennalDetail", "Sucess");
    }

    JsonNode Addons()
    {
        var list = db.bouquets.Where(b => b.network == 0 && Match(b)).ToList();
        return list.Any() ? Ok(Arr(list, b => Addon(b, F("PackName"))), "getAddondetail") : NoneFound("getAddondetail");
    }

    JsonNode Networks() => Ok(Arr(db.networks, n => new JsonObject
    {
        ["NetworkID"] = n["id"].DeepClone(), ["NetworkName"] = n["name"].DeepClone(), ["Priority"] = n["id"].DeepClone(),
        ["Noofpackages"] = db.bouquets.Count(b => b.network == (int)n["id"]),
    }), "NetworkDetail");

    JsonNode NetworkPacks()
    {
        var list = db.bouquets.Where(b => b.network > 0 && b.network.ToString() == F("networkid") && Match(b)).ToList();
        return list.Any() ? Ok(Arr(list, b => NetworkPack(b, F("PackageName"))), "getPackageNetworkChannels", "Sucess") : NoneFound("getPackageNetworkChannels");
    }

    JsonNode Alacarte()
    {
        var list = db.channels.Where(c => c.price > 0 && Match(c)).GroupBy(c => c.genre).OrderBy(g => g.Key).ToList();
        return list.Any() ? Ok(Arr(list, g => new JsonObject { ["genre_id"] = g.Key, ["GenreName"] = GenreName(g.Key), ["channels"] = Arr(g, c => AlacarteChannel(c, F("PackName"))) }), "genre")
            : Fail("No channels found");
    }
    #endregion

    #region Subscriber's packs
    /// <summary>The packs named in a subscription string, by kind.</summary>
    JsonNode CustomerPacks()
    {
        string subscribed = F("packageName");
        var items = Entries(subscribed).Select(e => db.FindName(e[0])).Where(i => i != null).Distinct().ToList();
        if (!items.Any())
            return Fail("No packs");
        var reply = new JsonObject { ["Response"] = "Success" };
        void Put(string key, IEnumerable<JsonObject> list) { if (list.Any()) reply[key] = new JsonArray(list.ToArray()); }
        Put("pack_Curated", items.Where(i => i.kind == "pack").Select(p => Curated(p, subscribed)));
        Put("pack_Talvitec", items.Where(i => i.kind == "bouquet" && i.network == 0).Select(b => Addon(b, subscribed)));
        Put("pack_Broadcaster", items.Where(i => i.kind == "bouquet" && i.network > 0).Select(b => Addon(b, subscribed)));
        Put("pack_Alacarte", items.Where(i => i.kind == "channel").Select(c =>
        {
            var o = Channel(c);
            o["PacksNamesList"] = NamesList(c, subscribed);
            return o;
        }));
        return reply;
    }

    /// <summary>Get_Subscription_details: the plan and packs in force (failure for an expired account);
    /// Get_Subscription_details_inactive: everything the account held, to renew.</summary>
    JsonNode Subscriptions()
    {
        var s = db.BySmc(P(0));
        bool inForce = method == "Get_Subscription_details";
        if (s == null || inForce && !s.Active)
            return Fail(s == null ? "Invalid smart card number" : "No active subscription");
        var rows = new List<JsonObject>();
        if (db.Find(s.plan) is { } plan)
            rows.Add(SubRow(plan, s.planMonths, "Basepack"));
        foreach (var sub in s.subs.Where(b => !inForce || b.end >= DateTime.Today))
            if (db.Find(sub.id) is { } item)
                rows.Add(SubRow(item, sub.cycle, item.kind == "bouquet" ? "Bouquet" : "Addon"));
        return Ok(new JsonArray(rows.ToArray()));
    }

    static JsonObject SubRow(Item i, int cycle, string type) => new()
    {
        ["PackageID"] = i.id.ToString(), ["Addon_Name"] = i.name, ["Addon_Poid"] = i.poid, ["Addon_Cycle"] = cycle.ToString(),
        ["Addon_type"] = type, ["Addon_Amount"] = Money(i.price * Math.Max(cycle, 1)),
    };

    JsonNode CancelAddon()
    {
        var s = db.BySmc(F("smc"));
        var item = db.FindPoid(F("Poid"));
        var sub = s?.subs.FirstOrDefault(b => b.id == item?.id);
        if (sub == null)
            return Fail(s == null ? "Invalid smart card number" : "This pack is not subscribed");
        Unsubscribe(s, sub, item);
        return Ok("0");
    }
    #endregion

    #region MY FTA
    /// <summary>The pack's free channels are fixed (Poid "0", selected); the other free channels are the
    /// subscriber's to choose.</summary>
    JsonNode MyFtaChannels()
    {
        var s = db.BySmc(F("Smc"));
        int.TryParse(F("packageid"), out var id);
        var pack = db.Find(id) ?? db.packs.First(p => p.name == "MY FTA");
        if (s == null)
            return Fail("No FTA channels.");
        var fixedIds = pack.channels.ToHashSet();
        var free = db.channels.Where(c => c.fta && (c.product == 1 || s.type == "HD")).ToList();
        return Ok(new JsonArray(new JsonObject
        {
            ["PackageId"] = id, ["PackageName"] = F("packagename"), ["PackageNewPrice"] = pack.price, ["PackageExistPrice"] = pack.price,
            ["OverAllChannelCount"] = free.Count,
            ["Genres"] = Genres(free, c => fixedIds.Contains(c.id) ? Channel(c, "1", "0") : Channel(c, s.fta.Contains(c.id) ? "1" : "0")),
        }), "GetchennalDetail", "Sucess");
    }

    JsonNode FtaList() => db.BySmc(P(0)) is { } s
        ? Ok(Arr(db.channels.Where(c => c.fta), c => new JsonObject
        {
            ["DEAL_POID"] = c.poid, ["DEAL_NAME"] = c.name, ["RATE"] = 0, ["Short_Name"] = c.sms, ["Channel_Logo"] = c.logo,
            ["fld_Status"] = s.fta.Contains(c.id) ? "1" : "0", ["Status"] = "Active",
        }))
        : Fail("Invalid smart card number");

    /// <summary>ChDetails = logo@poid@name@status items joined by "#"; status 1 = chosen.</summary>
    JsonNode FtaUpdate()
    {
        var s = db.BySmc(F("smc"));
        if (s == null)
            return new JsonObject { ["Response"] = "Failure", ["data"] = new JsonObject { ["Status"] = "Invalid smart card number" } };
        s.fta = F("ChDetails").Split('#', StringSplitOptions.RemoveEmptyEntries).Select(d => d.Split('@'))
            .Where(d => d.ElementAtOrDefault(3) == "1" && d[1] != "0").Select(d => db.FindPoid(d[1])).Where(c => c is { fta: true })
            .Select(c => c.id).Distinct().ToList();
        Log.Write($"MY FTA of {s.smc} ({F("btntype")}): {string.Join(", ", s.fta)}");
        return Ok(F("btntype") == "Submit" ? "Your FTA channels are submitted" : "Your FTA channels are updated");
    }
    #endregion
}
