// Stand-in for the app's servers: the endpoints. Every method name the app calls is distinct, so requests are
// dispatched on the last path segment; each answer uses the envelope the app's service for it parses
// (quirks included: "Responce", "Sucess", "Data"). Account, help, home and recharge endpoints are here,
// the package endpoints in Packs.cs.
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace Talvitec.Backend;

public partial class Api
{
    const string Key = "ENCRYPTION_KEY_PLACEHOLDER";
    const string Gateway = "http://payment.dthprovider.example/mobilepreprodpg/";
    readonly Store db;
    readonly Dictionary<string, Func<JsonNode>> handlers;
    readonly JsonObject firebase = new() { ["Talvitec_RemoteConfig"] = new JsonObject { ["IsEnableLog"] = true } };
    // The request being served (one at a time: the store is locked while serving).
    Dictionary<string, string> form;
    string[] plain;

    public Api(Store store)
    {
        db = store;
        handlers = new()
        {
            // Accounts (LoginAPIServices)
            ["Get_login_details"] = Login, ["Get_user_password"] = UserPassword, ["Get_change_pwd"] = ChangePassword,
            ["Get_rmn_change"] = ChangeRmn, ["Get_Mobileotp_generate"] = SendOtp, ["Get_pwdotp_verify"] = VerifyOtp,
            ["insert_PushNotification"] = PushToken,
            // Help (HelpAPIServices)
            ["get_Sunshine_store"] = Stores, ["get_customercareInfo"] = States, ["Get_Customercare_Contact"] = CareContact,
            ["OEARefresh_Get_Params"] = RefreshTypes, ["OEARefresh"] = Refresh, ["SRCreation_Data_Loading"] = ComplaintTypes,
            ["create_sr"] = CreateSr, ["Customer_SR_Status"] = SrStatus,
            // Home (HomeAPIService)
            ["Get_Recommended_Pack"] = Recommended, ["Get_Recommended_Pack_LDR"] = RecommendedPrices, ["Get_Offer_Cashback"] = Offers,
            // Profile and recharge (ProfileAPIServices, RechargeAPIServices)
            ["Get_TransactionHistory_Hybird"] = Transactions, ["Get_byAmount"] = ByAmount, ["Get_byMonth"] = ByMonth,
            ["Get_pur_addon"] = PurAddon, ["Set_Subscribe_UnSubscribe_Addon"] = PurchaseWallet, ["Get_Cart_Calculation"] = CartCalculation,
            ["Get_Recharge_Init"] = RechargeInit,
            // Packages (PackagesAPIServices, Packs.cs)
            ["getlanguage"] = Languages, ["getproduct"] = Products, ["getPackdetail"] = PackDetail, ["getPackdetailsearch"] = PackDetailSearch,
            ["Getchanneldetail"] = ChannelDetail, ["getChanneldetail_myfta"] = MyFtaChannels, ["getChanneldetail_myfta_new"] = MyFtaChannels,
            ["getAddondetail"] = Addons, ["getAddondetailsearch"] = Addons, ["getNetworks"] = Networks,
            ["getPackageNetworkChannels"] = NetworkPacks, ["getPackageNetworkSearchChannels"] = NetworkPacks,
            ["getAlacartedetail"] = Alacarte, ["getAlacartedetailsearch"] = Alacarte, ["GetAllCustPackages"] = CustomerPacks,
            ["Addon_Cancellation_local"] = CancelAddon, ["Get_FTA_Alacarte"] = FtaList, ["insert_FTA_Alacarte"] = FtaUpdate,
            ["Get_Subscription_details"] = Subscriptions, ["Get_Subscription_details_inactive"] = Subscriptions,
        };
    }

    #region Dispatch
    /// <summary>A request through the proxy, to one of the app's hosts.</summary>
    public Reply Handle(Request req, Uri url)
    {
        lock (db)
        {
            if (!url.Host.EndsWith(".example"))
                return new Reply(502, "{}");
            form = Form(Encoding.UTF8.GetString(req.Body));
            foreach (var q in Form(url.Query.TrimStart('?'))) form.TryAdd(q.Key, q.Value);
            plain = form.TryGetValue("splainText", out var enc) ? Decrypt(enc) : null;
            if (url.Host == "app-log.dthprovider.example")
                return FirebaseLog(req, url);
            if (url.AbsolutePath.Contains("/mobilepreprodpg/"))
                return GatewayPage(url);
            if (url.Host == "chat.dthprovider.example")
                return ChatPage(url);
            string name = method = url.Segments.Last();
            Log.Write($"{req.Method} {url.Host}{url.AbsolutePath} " + (plain != null ? $"decrypted='{string.Join('|', plain)}'"
                : string.Join("&", form.Select(f => f.Key + "=" + f.Value))));
            if (!handlers.TryGetValue(name, out var handler))
                return new Reply(404, Fail("Unknown method " + name).ToJsonString());
            var body = handler().ToJsonString();
            Log.Write($"  -> {(body.Length > 300 ? body[..300] + "…" : body)}");
            return new Reply(200, body);
        }
    }

    /// <summary>A request to the stand-in itself: only tests send these.</summary>
    public Reply Control(Request req, Uri url)
    {
        lock (db)
        {
            if (req.Method == "POST" && url.AbsolutePath == "/__control/pay-next")
            {
                db.payNext++;
                Log.Write("control: the next payment at the gateway will be paid");
                return new Reply(200, new JsonObject { ["payNext"] = db.payNext }.ToJsonString());
            }
            return new Reply(404, "{}");
        }
    }

    static Dictionary<string, string> Form(string text) => text.Split('&', StringSplitOptions.RemoveEmptyEntries)
        .Select(p => p.Split('=', 2)).GroupBy(p => WebUtility.UrlDecode(p[0]))
        .ToDictionary(g => g.Key, g => WebUtility.UrlDecode(g.Last().ElementAtOrDefault(1) ?? ""));

    /// <summary>splainText: Base64 of TripleDES (ECB, PKCS7, key = MD5 of the key text) of the "|"-joined fields.</summary>
    string[] Decrypt(string b64)
    {
        using var des = TripleDES.Create();
        des.Key = MD5.HashData(Encoding.UTF8.GetBytes(Key));
        des.Mode = CipherMode.ECB;
        des.Padding = PaddingMode.PKCS7;
        var cipher = Convert.FromBase64String(b64);
        using var decryptor = des.CreateDecryptor();
        var text = Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
        if (form.TryGetValue("count", out var count) && count != Encoding.ASCII.GetByteCount(text).ToString())
            Log.Write($"  count {count} does not match the decrypted text");
        return text.Split('|');
    }

    string F(string name) => form.TryGetValue(name, out var v) ? v : "";
    string P(int i) => plain != null && i < plain.Length ? plain[i] : "";
    #endregion

    #region Envelopes
    static JsonObject Ok(JsonNode data, string key = "data", string status = "Success", string statusKey = "Response") =>
        new() { [statusKey] = status, [key] = data };

    static JsonObject Fail(string status, string key = "Status") =>
        new() { ["Response"] = "Failure", ["data"] = new JsonArray(new JsonObject { [key] = status }) };

    static JsonArray Arr<T>(IEnumerable<T> items, Func<T, JsonNode> f) => new(items.Select(f).ToArray());

    static JsonArray Copy(JsonArray a) => a.DeepClone().AsArray();

    /// <summary>The objects of a JSON list the app sent; S and N read a field whether it came as text or number.</summary>
    static List<JsonObject> Rows(string json) => string.IsNullOrWhiteSpace(json) ? new() : JsonNode.Parse(json).AsArray().OfType<JsonObject>().ToList();
    static string S(JsonObject o, string key) => o[key]?.ToString() ?? "";
    static int N(JsonObject o, string key) => double.TryParse(S(o, key), NumberStyles.Float, Store.Inv, out var v) ? (int)v : 0;

    static string Money(double v) => Store.Money(v);

    static string Months(int m) => m == 1 ? "1 Month" : $"{m} Months";
    #endregion

    #region Accounts
    JsonNode Login()
    {
        string id = P(0).Trim();
        var (rows, refusal) = P(1) switch
        {
            "01" => (db.subscribers.Where(s => s.smc == id), "Invalid smart card number"),
            "02" => (db.subscribers.Where(s => s.rmn == id), "Mobile number is not registered"),
            "03" => (db.subscribers.Where(s => string.Equals(s.crid, id, StringComparison.OrdinalIgnoreCase)), "Invalid CR-ID"),
            _ => (Enumerable.Empty<Subscriber>(), "Invalid login type"),
        };
        return rows.Any() ? Ok(Arr(rows, LoginRow)) : Fail(refusal);
    }

    JsonObject LoginRow(Subscriber s)
    {
        var plan = db.Find(s.plan);
        var addons = s.subs.Select(b => (sub: b, item: db.Find(b.id))).Where(x => x.item != null).ToList();
        var language = db.languages.FirstOrDefault(l => (int)l["id"] == plan?.lang);
        var lastRecharge = s.txns.LastOrDefault(t => t.credit);
        return new JsonObject
        {
            ["CUST_SMARTCARD"] = s.smc, ["SMARTCARD"] = s.smc, ["CUST_CRID"] = s.crid, ["CUST_TYPE"] = s.type,
            ["CUST_FNAME"] = s.name, ["CUST_ADDRESS"] = s.address, ["CUST_CITY"] = s.city, ["CUST_STATE"] = s.state,
            ["CUST_COUNTRY"] = "India", ["CUST_ZIP"] = s.zip, ["CUST_MAIL"] = s.mail, ["CUST_RMN"] = s.rmn ?? "",
            // The plan amount in whole rupees: the app reads it with Convert.ToInt64 (Profile, BasePlan).
            ["CUST_PLAN"] = plan?.name ?? "", ["CUST_PLAN_AMOUNT"] = Math.Round(plan?.price ?? 0).ToString(Store.Inv), ["CUST_PLAN_MONTH"] = s.planMonths.ToString(),
            ["CUST_STATUS"] = s.Active ? "0" : "1", ["CUST_EXP"] = s.exp.ToString("yyyy-MM-dd"), ["CUST_BAL"] = Money(s.balance),
            ["Last_Recharge_Date"] = lastRecharge?.at.ToString("yyyy-MM-dd") ?? "", ["Wallet_LastUpdate"] = s.walletUpdate.ToString("yyyy-MM-dd"),
            // Each add-on as name|start|end|flag (d/M/yyyy; flag 1 = expired), comma separated: the app sends it back as is.
            ["CUST_ACCOUNT_ADDON"] = string.Join(",", addons.Select(x => string.Join("|", x.item.name, Dmy(x.sub.start), Dmy(x.sub.end), x.sub.end < DateTime.Today ? "1" : "0"))),
            ["CUST_ACCOUNT_ADDON_COUNT"] = addons.Count(x => x.sub.end >= DateTime.Today).ToString(),
            ["CUSTOMER_PLAN_TYPE"] = "Prepaid", ["Package_ID"] = plan?.id.ToString() ?? "", ["Package_Name"] = plan?.name ?? "",
            ["Channel_Count"] = ((plan?.channels.Count ?? 0) + (plan?.name == "MY FTA" ? s.fta.Count : 0)).ToString(),
            ["Language_Name"] = (string)language?["name"] ?? "", ["Android_VersionNumber"] = s.appVersion, ["IOS_VersionNumber"] = s.appVersion,
            ["PlayStoreURL"] = "", ["AppStoreURL"] = "",
            ["IsPackDisabled"] = s.Active || s.renewable ? 1 : 0, ["IsMarketPack"] = 0, ["IsChurnPack"] = 0,
        };
    }

    static string Dmy(DateTime d) => d.ToString("d'/'M'/'yyyy");

    JsonNode UserPassword() => db.BySmc(P(0)) is { } s
        ? Ok(new JsonArray(new JsonObject { ["UserPassword"] = s.password })) : Fail("Invalid smart card number");

    JsonNode ChangePassword()
    {
        var s = db.BySmc(P(0));
        if (s == null || string.IsNullOrEmpty(P(2)))
            return Fail(db.passwordValues["failure"]);
        if (s.password != P(1))
            return Fail(db.passwordValues["incorrect"]);
        s.password = P(2);
        Log.Write($"password of {s.smc} changed");
        return Ok(new JsonArray(new JsonObject { ["status"] = db.passwordValues["success"] }));
    }

    JsonNode ChangeRmn()
    {
        var s = db.BySmc(P(0));
        string mobile = P(2).Trim();
        if (s == null || mobile.Length != 10 || !mobile.All(char.IsDigit) || mobile == s.rmn)
            return Fail(db.passwordValues["failure"]);
        if (s.password != P(1))
            return Fail(db.passwordValues["incorrect"]);
        Log.Write($"SMS to {mobile}: smart card {s.smc} is now registered to this number (was {s.rmn})");
        s.rmn = mobile;
        return Ok(new JsonArray(new JsonObject { ["status"] = db.passwordValues["success"] }));
    }

    JsonNode SendOtp()
    {
        var s = db.BySmc(P(0));
        if (s == null)
            return Fail("Invalid smart card number");
        if (string.IsNullOrEmpty(s.rmn))
            return Fail("No mobile number is registered to this smart card");
        string otp = RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6"), tid = db.Next("OT", 10);
        db.otps[tid] = (s.smc, otp, DateTime.Now.AddMinutes(10));
        Log.Write($"SMS to {s.rmn}: {otp} is your OTP for smart card {s.smc} (Trans_id {tid}), valid for 10 minutes");
        string masked = new string('X', 6) + s.rmn[^4..];
        return Ok(new JsonArray(new JsonObject
        {
            ["Trans_id"] = tid, ["Mobile"] = masked, ["Status_code"] = "0", ["Status"] = "OTP sent to your registered mobile number " + masked,
        }));
    }

    JsonNode VerifyOtp()
    {
        bool ok = db.otps.TryGetValue(P(1), out var o) && o.smc == P(0) && o.otp == P(2).Trim() && o.until >= DateTime.Now;
        if (ok) db.otps.Remove(P(1));
        return Ok(new JsonArray(new JsonObject { ["Trans_id"] = P(1), ["Status_code"] = ok ? "0" : "1", ["Status"] = ok ? "OTP verified" : "Invalid OTP" }));
    }

    JsonNode PushToken()
    {
        if (db.BySmc(P(0)) == null)
            return Fail("Invalid smart card number");
        Log.Write($"push token of {P(0)} ({P(3)}): {P(2)}");
        return Ok("1");
    }
    #endregion

    #region Help
    JsonNode Stores()
    {
        string pin = F("pincode").Trim();
        var found = db.stores.Where(s => (string)s["pincode"] == pin).ToList();
        if (!found.Any() && pin.Length >= 3)
            found = db.stores.Where(s => ((string)s["pincode"]).StartsWith(pin[..3])).ToList();
        return found.Any() ? Ok(Arr(found, s => s.DeepClone())) : Fail("No store found near pincode " + pin);
    }

    JsonNode States() => Ok(Arr(db.states, s => new JsonObject { ["fld_id"] = s["fld_id"]?.DeepClone(), ["fld_contact_no"] = s["fld_contact_no"]?.DeepClone(), ["fld_state"] = s["fld_state"]?.DeepClone() }));

    /// <summary>The helpline of the state where the plan's language is spoken (the first state when none).</summary>
    JsonNode CareContact()
    {
        var plan = db.FindName(F("PlanName"));
        var st = db.states.FirstOrDefault(s => (int?)s["lang"] == plan?.lang) ?? db.states[0];
        return Ok(new JsonArray(new JsonObject { ["StateName"] = st["fld_state"]?.DeepClone(), ["Contact"] = st["fld_contact_no"]?.DeepClone(), ["Email"] = st["Email"]?.DeepClone(), ["ChatURL"] = st["ChatURL"]?.DeepClone() }));
    }

    JsonNode RefreshTypes() => Ok(new JsonArray(new JsonObject { ["refreshtype"] = Copy(db.refreshTypes) }), "Data");

    JsonNode Refresh()
    {
        var s = db.BySmc(F("smc"));
        var type = db.refreshTypes.FirstOrDefault(t => (string)t["ID"] == F("refreshtype"));
        string error = s == null ? "Invalid smart card number" : type == null ? "Invalid refresh type" : !s.Active ? "Your account is inactive. Please recharge to refresh your set top box" : null;
        if (error != null)
            return new JsonObject { ["Response"] = "Failure", ["Data"] = new JsonObject { ["message"] = error } };
        Log.Write($"refresh '{type["Type"]}' sent to set top box {s.smc}");
        return Ok(new JsonObject { ["message"] = $"Refresh request for {type["Type"]} is sent. Keep your set top box switched on for 15 minutes" }, "Data");
    }

    JsonNode ComplaintTypes() => new JsonObject { ["Response"] = "Success", ["Service_Type"] = Copy(db.serviceTypes), ["SR_Type"] = Copy(db.srTypes) };

    JsonNode CreateSr()
    {
        if (db.BySmc(F("smc")) == null)
            return Fail("Invalid smart card number", "message");
        var c = new Complaint
        {
            sr = "SR" + DateTime.Now.ToString("yyMMdd") + db.Next("", 6), smc = F("smc"), type = F("typeID"), callType = F("Fld_CallType"),
            subType = F("Fld_CallSubType"), symptom = F("Fld_Symptom"), message = F("message"), mobile = F("My_MobileNo"),
        };
        db.complaints.Add(c);
        Log.Write($"complaint {c.sr} for {c.smc}: {c.callType} / {c.subType} / {c.symptom}: {c.message}");
        return Ok(new JsonArray(new JsonObject { ["message"] = "Your complaint is registered. Your SR number is " + c.sr }));
    }

    JsonNode SrStatus()
    {
        var c = db.complaints.FirstOrDefault(x => string.Equals(x.sr, F("SR_Number").Trim(), StringComparison.OrdinalIgnoreCase));
        return c == null
            ? new JsonObject { ["Response"] = "Failure", ["Data"] = new JsonObject { ["message"] = "Invalid SR number" } }
            : Ok(new JsonObject { ["message"] = $"{c.status}: {c.callType} - {c.symptom}", ["TAT"] = c.tat }, "Data");
    }
    #endregion

    #region Home
    /// <summary>Packs of the subscriber's box type, other than the current one.</summary>
    JsonNode Recommended()
    {
        var s = db.BySmc(F("smc"));
        if (s == null)
            return Fail("Invalid smart card number");
        var packs = db.packs.Where(p => p.HDorSD == s.type && p.id != s.plan && p.price > 0).Take(4);
        return Ok(Arr(packs, p => new JsonObject { ["PackageID"] = p.id, ["packageName"] = p.name, ["poid"] = p.poid, ["Pack_rate"] = p.price, ["No_of_Channels"] = p.channels.Count }));
    }

    JsonNode RecommendedPrices() => db.FindName(F("PlanName")) is { kind: "pack" } p
        ? Ok(Arr(db.months, m => new JsonObject { ["PriceDescription"] = Months(m), ["Pack_rate"] = Money(p.price * m), ["PackageTotalPrice"] = Money(db.WithGst(p.price * m)), ["Poid"] = $"{p.poid}-{m}" }))
        : Fail("Plan not found");

    JsonNode Offers() => Ok(Copy(db.offers), db.offerKey);
    #endregion

    #region Wallet, recharge and payment
    JsonNode Transactions() => db.BySmc(P(0)) is { } s
        ? Ok(Arr(Enumerable.Reverse(s.txns), t => new JsonObject
        {
            ["RecDate"] = t.at.ToString("dd-MM-yyyy hh:mm:ss tt", Store.Inv), ["Amount"] = Money(t.amount), ["Description"] = t.text,
            ["Tnxid"] = t.id, ["RESULTS_ID"] = 1, ["DEVICE_ID"] = "", ["Credit"] = t.credit ? Money(t.amount) : "", ["Debit"] = t.credit ? "" : Money(t.amount),
        }))
        : Fail("Invalid Smartcard");

    JsonNode ByAmount() => Ok(Arr(db.amounts, a => new JsonObject { ["amt"] = a }));

    JsonNode ByMonth() => db.FindName(F("plan")) is { kind: "pack" } p
        ? Ok(Arr(db.months, m => new JsonObject { ["fld_poid"] = $"{p.poid}-{m}", ["fld_month"] = Months(m), ["fld_amount"] = Money(p.price * m), ["fld_amount_gst"] = Money(db.WithGst(p.price * m)) }))
        : Fail("Plan not found");

    /// <summary>Price with GST of an item for a cycle (0 = unlimited, charged as one month).</summary>
    double Cost(Item item, int cycle) => db.WithGst(item.price * Math.Max(cycle, 1));

    /// <summary>Buys (or renews) an item from the wallet; false when the balance does not cover it.</summary>
    bool Buy(Subscriber s, Item item, int cycle, string what)
    {
        double cost = Cost(item, cycle);
        if (cost > s.balance + 0.01)
            return false;
        db.Book(s, cost, $"{what} {item.name} ({Months(Math.Max(cycle, 1))})", false);
        db.Subscribe(s, item, cycle);
        return true;
    }

    /// <summary>Ends a subscription and gives back its unused days (at most what its cycle cost).</summary>
    void Unsubscribe(Subscriber s, Sub sub, Item item)
    {
        s.subs.Remove(sub);
        double days = (sub.end - DateTime.Today).TotalDays;
        if (days > 0)
            db.Book(s, Math.Min(Math.Round(db.WithGst(item.price) * days / 30, 2), Cost(item, sub.cycle)), "Refund " + item.name, true);
        else
            Log.Write($"{s.smc}: {item.name} removed");
    }

    JsonNode PurAddon()
    {
        var s = db.BySmc(P(1));
        if (s == null)
            return Fail("Invalid smart card number");
        return Ok(Arr(Rows(P(0)), a => new JsonObject
        {
            ["Addon_Name"] = db.FindPoid(S(a, "Addon_poid"))?.name ?? S(a, "Addon_name"),
            ["Result"] = db.FindPoid(S(a, "Addon_poid")) is not { } item ? "Not available" : Buy(s, item, N(a, "Addon_Cycle"), "Purchase") ? "Added successfully" : "Insufficient balance",
        }));
    }

    /// <summary>The account's whole new set of packs: "E" keeps what it holds (or buys what it lacks), "R" renews,
    /// and a held pack left out is unsubscribed. Charged from the wallet with GST.</summary>
    JsonNode PurchaseWallet()
    {
        var s = db.BySmc(P(2));
        if (s == null)
            return Fail("Invalid smart card number");
        var wanted = Rows(P(0)).Concat(Rows(P(1))).Select(w => (w: (id: N(w, "Addon_id"), cycle: N(w, "Addon_cycle"), type: S(w, "Type")), item: db.Find(N(w, "Addon_id")))).ToList();
        bool Holds(Item i) => i.kind == "pack" ? s.plan == i.id && s.Active : s.subs.Any(b => b.id == i.id && b.end >= DateTime.Today);
        var buy = wanted.Where(x => x.item != null && (x.w.type == "R" || !Holds(x.item))).ToList();
        if (buy.Sum(x => Cost(x.item, x.w.cycle)) > s.balance + 0.01)
            return Fail("Insufficient balance in your wallet");
        var results = new JsonArray();
        foreach (var sub in s.subs.Where(b => wanted.All(x => x.w.id != b.id)).ToList())
        {
            var item = db.Find(sub.id);
            Unsubscribe(s, sub, item);
            results.Add(new JsonObject { ["Addon_Name"] = item.name, ["Result"] = "Removed successfully" });
        }
        foreach (var x in wanted.Where(x => x.item == null))
            results.Add(new JsonObject { ["Addon_Name"] = x.w.id.ToString(), ["Result"] = "Pack not available" });
        foreach (var (w, item) in buy)
        {
            bool renew = Holds(item);
            Buy(s, item, w.cycle, renew ? "Renewal" : "Purchase");
            results.Add(new JsonObject { ["Addon_Name"] = item.name, ["Result"] = renew ? "Renewed successfully" : "Added successfully" });
        }
        return Ok(results);
    }

    /// <summary>Cart totals: pack prices for their cycles, GST on them, less the wallet when it is used.</summary>
    JsonNode CartCalculation()
    {
        double price = Rows(P(0)).Sum(l => db.Find(N(l, "PackageId")) is { } i ? i.price * Math.Max(N(l, "Addon_Cycle"), 1) : N(l, "Addon_amount"));
        double.TryParse(P(1), Store.Inv, out var balance);
        double gst = Math.Round(price * db.gstPercent / 100, 2), payable = price + gst;
        double grand = P(2) == "true" ? Math.Max(0, payable - balance) : payable;
        return Ok(new JsonArray(new JsonObject
        {
            ["PackagePrice"] = Money(price), ["NCF"] = Money(0), ["AmountPayable"] = Money(payable), ["WalletBalance"] = Money(balance),
            ["TotalPrice"] = Money(price), ["GSTPrice"] = Money(gst), ["GSTPercentage"] = db.gstPercent.ToString(Store.Inv), ["GrandTotal"] = Money(grand),
        }));
    }

    /// <summary>Fields: smartcard|name|RMN||amount|mode|UPI|CR-ID|time|packs|flexi amount|balance|flexi wallet.</summary>
    JsonNode RechargeInit()
    {
        var s = db.BySmc(P(0));
        if (s == null)
            return Fail("Invalid smart card number");
        if (!double.TryParse(P(4), Store.Inv, out var amount) || amount <= 0)
            return Fail("Invalid amount");
        var p = new Payment { tid = db.Next("TX", 10), smc = s.smc, amount = Math.Round(amount, 2), poiddtls = P(9) };
        db.payments[p.tid] = p;
        Log.Write($"payment {p.tid}: {s.smc} pays {Money(p.amount)} by {P(5)}");
        return Ok(new JsonArray(new JsonObject { ["Trans_id"] = p.tid, ["Transid_url"] = Gateway + "pay?tid=" + p.tid }));
    }

    /// <summary>The customer-care chat site (HelpPage's ChatURL): a chat page per state whose "End chat" link sends
    /// the browser to the closing URL the app watches for.</summary>
    Reply ChatPage(Uri url)
    {
        Log.Write($"GET {url.Host}{url.AbsolutePath}");
        string path = url.AbsolutePath.TrimEnd('/');
        return path.EndsWith("/closeModal")
            ? new Reply(200, "<html><head><title>Chat ended</title></head><body>Thank you for chatting with us</body></html>", "text/html")
            : new Reply(200, $"<html><head><title>Customer care chat</title></head><body>Chat with customer care ({path.TrimStart('/')}) <a href=\"{path}/closeModal\">End chat</a></body></html>", "text/html");
    }

    /// <summary>The gateway: its page settles the payment (failed unless a test asked for the next one to be paid)
    /// and sends the browser to the app's return URL, which answers the result.</summary>
    Reply GatewayPage(Uri url)
    {
        db.payments.TryGetValue(F("tid"), out var p);
        string back = Gateway + "GetHybridPaymentResponse?tid=" + WebUtility.UrlEncode(F("tid"));
        if (url.AbsolutePath.EndsWith("/pay"))
        {
            if (p?.status == "2")
                Settle(p, db.payNext > 0 && db.payNext-- > 0);
            return new Reply(302, $"<html><head><meta http-equiv=\"refresh\" content=\"0;url={back}\"></head><body>Payment {F("tid")}</body></html>", "text/html", back);
        }
        Log.Write($"GET {url.Host}{url.PathAndQuery} -> {(p == null ? "unknown" : p.status)}");
        return new Reply(200, new JsonObject
        {
            ["Response"] = p?.status == "0" ? "Success" : "Failure",
            ["data"] = new JsonObject
            {
                ["Trans_id"] = F("tid"), ["Trans_smc"] = p?.smc ?? "", ["Trans_amount"] = Money(p?.amount ?? 0),
                ["Payment_status"] = p?.status ?? "1", ["Recharge_status"] = p?.status ?? "1", ["Cashback"] = p?.cashback > 0 ? Money(p.cashback) : "0",
            },
        }.ToJsonString());
    }

    /// <summary>A paid recharge reaches the wallet, earns the best offer's cashback, then buys the cart's packs;
    /// an expired account with enough balance renews its plan for a month.</summary>
    void Settle(Payment p, bool paid)
    {
        p.status = paid ? "0" : "1";
        Log.Write($"payment {p.tid}: {(paid ? "paid" : "not paid (failed)")}");
        if (!paid)
            return;
        var s = db.BySmc(p.smc);
        db.Book(s, p.amount, "Recharge", true);
        p.cashback = db.offers.SelectMany(o => o["Details"].AsArray())
            .Where(d => double.TryParse(new string(((string)d["Avaliableoffer"]).Where(char.IsDigit).ToArray()), out var min) && p.amount >= min)
            .Select(d => double.Parse((string)d["Cashback"], Store.Inv)).DefaultIfEmpty(0).Max();
        if (p.cashback > 0)
            db.Book(s, p.cashback, "Cashback", true);
        var packs = p.poiddtls.TrimStart().StartsWith("[") ? Rows(p.poiddtls) : new();
        foreach (var line in packs)
            if (db.Find(N(line, "PackageId")) is { } item && !Buy(s, item, N(line, "Addon_Cycle"), "Recharge of"))
                Log.Write($"payment {p.tid}: balance too low for {item.name}");
        if (!packs.Any() && !s.Active && db.Find(s.plan) is { } plan)
            Buy(s, plan, 1, "Renewal");
    }
    #endregion

    #region Log store
    /// <summary>Firebase-style REST store: POST {path}.json adds a child with a new key, GET {path}.json reads.</summary>
    Reply FirebaseLog(Request req, Uri url)
    {
        var path = Uri.UnescapeDataString(url.AbsolutePath).Trim('/');
        path = path.EndsWith(".json") ? path[..^5] : path;
        JsonNode node = firebase;
        foreach (var part in path.Split('/', StringSplitOptions.RemoveEmptyEntries))
        {
            if (req.Method == "POST" && node[part] == null)
                node.AsObject()[part] = new JsonObject();
            node = node?[part];
        }
        // Any method other than POST only reads here, so PUT, PATCH and DELETE leave the store
        // unchanged. Firebase's REST API writes on PUT and PATCH and removes data on DELETE.
        if (req.Method != "POST")
            return new Reply(200, node?.ToJsonString() ?? "null");
        string key = db.Next("-Log", 8);
        // A body that is not JSON makes JsonNode.Parse throw here. Firebase answers such a write
        // with a 400 error.
        node.AsObject()[key] = JsonNode.Parse(req.Body);
        Log.Write($"log store: {path}/{key}");
        return new Reply(200, new JsonObject { ["name"] = key }.ToJsonString());
    }
    #endregion
}
