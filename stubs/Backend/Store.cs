// Stand-in for the app's servers: the data they hold. Loaded from data.json at start, then kept in memory
// (subscribers, their packs, wallet, FTA choices, complaints, OTPs, payments, transactions).
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Talvitec.Backend;

/// <summary>A pack (base/curated pack), a bouquet (network 0 = Talvitec, else a broadcaster's) or a channel.</summary>
public class Item
{
    public int id, lang, product = 1, network, genre;
    public string name, poid, sms, logo, kind;
    public double price;
    public List<int> channels = new();
    public List<string> cycles = new() { "1" };
    public bool fta => kind == "channel" && price == 0;
    public string HDorSD => product == 2 ? "HD" : "SD";
}

/// <summary>A subscription held by a subscriber: an item, its cycle in months and its validity.</summary>
public class Sub
{
    public int id, cycle = 1, days;
    public DateTime start, end;
}

public class Txn
{
    public DateTime at = DateTime.Now;
    public string id, text;
    public double amount;
    public bool credit;
}

public class Subscriber
{
    public string smc, rmn, crid, name, password, type = "SD", address, city, state, zip, mail, appVersion = "1.0";
    public int plan, planMonths = 1, expDays;
    public double balance;
    public DateTime exp, walletUpdate = DateTime.Today;
    public List<Sub> subs = new();
    public List<int> fta = new();
    public List<Txn> txns = new();
    public bool renewable; // expired, but its old packs can still be renewed (login IsPackDisabled 1)
    public bool Active => exp >= DateTime.Today;
}

public class Complaint
{
    public string sr, smc, type, callType, subType, symptom, message, mobile, status = "Open", tat = "48 hours";
}

public class Payment
{
    public string tid, smc, poiddtls, status = "2";
    public double amount, cashback;
}

/// <summary>The data file's content plus the state built while serving.</summary>
public class Store
{
    public List<Item> packs = new(), bouquets = new(), channels = new();
    public List<Subscriber> subscribers = new();
    public List<Complaint> complaints = new();
    public JsonArray products, languages, genres, networks, offers, states, stores, refreshTypes, serviceTypes, srTypes;
    public List<int> amounts = new(), months = new();
    public Dictionary<string, string> passwordValues = new();
    public string defaultPassword, offerKey;
    public double gstPercent = 18;
    public readonly Dictionary<string, Payment> payments = new();
    public readonly Dictionary<string, (string smc, string otp, DateTime until)> otps = new();
    public int payNext;
    int counter;
    public static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    public Store(string path)
    {
        var o = new JsonSerializerOptions { IncludeFields = true, PropertyNameCaseInsensitive = true };
        var root = JsonNode.Parse(File.ReadAllText(path))!.AsObject();
        T Get<T>(string key) => root[key].Deserialize<T>(o);
        packs = Get<List<Item>>("packs");
        bouquets = Get<List<Item>>("bouquets");
        channels = Get<List<Item>>("channels");
        packs.ForEach(p => p.kind = "pack");
        bouquets.ForEach(p => p.kind = "bouquet");
        channels.ForEach(p => p.kind = "channel");
        subscribers = Get<List<Subscriber>>("subscribers");
        complaints = Get<List<Complaint>>("complaints");
        amounts = Get<List<int>>("amounts");
        months = Get<List<int>>("months");
        passwordValues = Get<Dictionary<string, string>>("passwordValues");
        defaultPassword = (string)root["defaultPassword"];
        offerKey = (string)root["offerKey"];
        gstPercent = (double)root["gstPercent"];
        foreach (var k in new[] { "products", "languages", "genres", "networks", "offers", "states", "stores", "refreshTypes", "serviceTypes", "srTypes" })
            GetType().GetField(k).SetValue(this, root[k].AsArray());
        // Dates in the file are days from today, so the accounts keep their state whatever the day.
        foreach (var s in subscribers)
        {
            s.exp = DateTime.Today.AddDays(s.expDays);
            s.password ??= defaultPassword;
            foreach (var b in s.subs)
            {
                b.end = DateTime.Today.AddDays(b.days);
                b.start = b.end.AddMonths(-Math.Max(b.cycle, 1));
            }
        }
    }

    public Item Find(int id) => packs.Concat(bouquets).Concat(channels).FirstOrDefault(i => i.id == id);
    public Item FindPoid(string poid) => packs.Concat(bouquets).Concat(channels).FirstOrDefault(i => i.poid == poid);
    public Item FindName(string name) => packs.Concat(bouquets).Concat(channels).FirstOrDefault(i => string.Equals(i.name, name?.Trim(), StringComparison.OrdinalIgnoreCase));
    public Subscriber BySmc(string smc) => subscribers.FirstOrDefault(s => s.smc == smc?.Trim());
    public string Next(string prefix, int digits) => prefix + (++counter).ToString().PadLeft(digits, '0');

    public static string Money(double v) => Math.Round(v, 2).ToString("0.00", Inv);
    public double WithGst(double v) => Math.Round(v * (1 + gstPercent / 100), 2);

    /// <summary>Books a wallet movement and keeps it in the transaction history.</summary>
    public void Book(Subscriber s, double amount, string text, bool credit)
    {
        s.balance = Math.Round(s.balance + (credit ? amount : -amount), 2);
        s.walletUpdate = DateTime.Today;
        s.txns.Add(new Txn { id = Next("T", 9), amount = amount, text = text, credit = credit });
        Log.Write($"wallet {s.smc}: {(credit ? "+" : "-")}{Money(amount)} {text} -> balance {Money(s.balance)}");
    }

    /// <summary>Adds or renews a subscription for cycle months (0 = unlimited, taken as one month).
    /// A base pack renews the account's plan and expiry instead.</summary>
    public void Subscribe(Subscriber s, Item item, int cycle)
    {
        int m = Math.Max(cycle, 1);
        if (item.kind == "pack")
        {
            var from = s.plan == item.id && s.Active ? s.exp : DateTime.Today;
            s.plan = item.id;
            s.planMonths = m;
            s.exp = from.AddMonths(m);
            return;
        }
        var sub = s.subs.FirstOrDefault(b => b.id == item.id);
        if (sub == null) s.subs.Add(sub = new Sub { id = item.id, start = DateTime.Today, end = DateTime.Today });
        if (sub.end < DateTime.Today) sub.start = sub.end = DateTime.Today;
        sub.cycle = cycle;
        sub.end = sub.end.AddMonths(m);
    }
}

public static class Log
{
    public static void Write(string text) => Console.WriteLine($"{DateTime.Now:HH:mm:ss} {text}");
}
