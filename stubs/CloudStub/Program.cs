// CloudStub: a stand-in for the cloud services that UpgradeAccout calls (sign-in, users and
// organisations, subscriptions, app store, orders, partners, serials and the online accounting
// service). It is not the real service: it keeps in-memory state, answers only the routes the
// library calls, computes each answer from the request and that state, and listens on the loopback
// address named by CloudUrl in the config file given as its argument.
// Run: dotnet CloudStub.dll <path of config/CloudSubscribeConfig.xml>
// Routes under /stub/ are for tests only (the registration-code outbox, paid state, orders).
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Xml.Linq;

var config = XDocument.Load(args[0]).Root;
string Setting(string name) => config.Element(name)?.Value.Trim() ?? "";
var cloudUrl = new Uri(Setting("CloudUrl"));
string appKey = Setting("AppKey"), appSecret = Setting("AppSecret");
string clientId = Setting("ClientId"), clientSecret = Setting("ClientSecret");
string appId = Setting("AppID"), originCode = Setting("OriginCode");
var products = new HashSet<string> { Setting("ProductID"), Setting("ZybProductID") };

var state = new State();
state.Seed(JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json"))));

var builder = WebApplication.CreateBuilder();
builder.Logging.ClearProviders();
builder.WebHost.UseUrls($"http://{cloudUrl.Host}:{cloudUrl.Port}");
var app = builder.Build();

// ---------- request reading ----------
string Q(HttpContext c, string k) => c.Request.Query[k].ToString();
string H(HttpContext c, string k) => WebUtility.UrlDecode(c.Request.Headers[k].ToString());
async Task<string> Body(HttpContext c) { using var r = new StreamReader(c.Request.Body, Encoding.UTF8); return await r.ReadToEndAsync(); }
// k=v&k=v, values URL-encoded
Dictionary<string, string> Pairs(string body) => body.Split('&', StringSplitOptions.RemoveEmptyEntries)
    .Select(p => p.Split('=', 2)).ToDictionary(p => p[0], p => p.Length < 2 ? "" : WebUtility.UrlDecode(p[1]));
async Task<JsonObject> PreJson(HttpContext c, string pre) =>
    JsonNode.Parse(Pairs(await Body(c)).GetValueOrDefault(pre) ?? "{}")?.AsObject() ?? new JsonObject();
string S(JsonNode n, string k) => n?[k]?.ToString() ?? "";

// ---------- answers ----------
var plain = new JsonSerializerOptions();
IResult Json(object o, int status = 200) => Results.Text(JsonSerializer.Serialize(o, plain), "application/json; charset=utf-8", Encoding.UTF8, status);
IResult Fail(string code) => Json(new { result = false, errorCode = code });
IResult Ok(Dictionary<string, object> more = null)
{
    var d = new Dictionary<string, object> { ["result"] = true };
    foreach (var kv in more ?? new()) d[kv.Key] = kv.Value;
    return Json(d);
}
// the platform's own codes for a wrong appKey/appSecret/client
string App(string key, string secret = null) =>
    key != null && key != appKey ? "10006" : secret != null && secret != appSecret ? "10007" : null;
string Client(string id, string secret) => id != clientId ? "25020" : secret != null && secret != clientSecret ? "25019" : null;

// ================= sign-in, users, organisations =================
app.MapPost("/internal_api/client_authentication_with_userInfo", (HttpContext c) =>
{
    lock (state)
    {
        var err = Client(Q(c, "client_id"), Q(c, "client_secret"));
        if (err != null) return Json(new { auth_result = false, errorCode = err });
        if (Q(c, "auth_username").Length > 100) return Json(new { auth_result = false, errorCode = "10003" });
        var user = state.UserByIdentify(Q(c, "auth_username"));
        if (user == null) return Json(new { auth_result = false, errorCode = "20119" });
        if (!user.Activated) return Json(new { auth_result = false, errorCode = "20130" });
        string wrong = state.CheckPassword(user, Q(c, "password").ToLowerInvariant());
        if (wrong != null) return Json(new { auth_result = false, errorCode = wrong });
        return Json(new { auth_result = true, user_id = user.UserId, access_token = state.NewToken(user) });
    }
});

app.MapPost("/internal_api/v1/user/findUserByIdentify", async (HttpContext c) =>
{
    var info = await PreJson(c, "userInfo");
    lock (state)
    {
        var err = App(Q(c, "appKey"));
        if (err != null) return Fail(err);
        var user = state.UserByIdentify(S(info, "userIdentify"));
        return Ok(new() { ["exists"] = user == null ? "0" : "1", ["userId"] = user?.UserId ?? "" });
    }
});

IResult SendCode(HttpContext c, string identify, string usedCode)
{
    lock (state)
    {
        var err = App(Q(c, "appKey"));
        if (err != null) return Fail(err);
        if (string.IsNullOrEmpty(identify)) return Fail("10004");
        if (state.UserByIdentify(identify)?.Activated == true) return Fail(usedCode);
        state.Outbox[identify] = RandomNumberGenerator.GetInt32(100000, 1000000).ToString();
        return Ok();
    }
}
app.MapGet("/internal_api/v1/emailRegisterCode", (HttpContext c) => SendCode(c, Q(c, "email"), "20103"));
app.MapGet("/internal_api/v1/mobileMsg", (HttpContext c) => SendCode(c, Q(c, "mobile"), "20104"));

async Task<IResult> Register(HttpContext c, string pre, string key, string usedCode)
{
    var info = await PreJson(c, pre);
    lock (state)
    {
        var err = App(Q(c, "appKey")) ?? (c.Request.Query.ContainsKey("client_id") ? Client(Q(c, "client_id"), Q(c, "client_secret")) : null);
        if (err != null) return Fail(err);
        if (S(info, "originCode") != originCode) return Fail("20001");
        string identify = S(info, key);
        var existing = state.UserByIdentify(identify);
        if (existing?.Activated == true) return Fail(usedCode);
        if (!state.Outbox.TryGetValue(identify, out var code) || code != S(info, "registCode")) return Fail("20010");
        state.Outbox.Remove(identify);
        var user = existing ?? state.AddUser(identify, S(info, "name"));
        user.Name = S(info, "name");
        user.Password = S(info, "password");
        user.Activated = true;
        return Ok(new() { ["userId"] = user.UserId });
    }
}
app.MapPost("/internal_api/v1/orgUser/regEnterUserWithEmailCode", async (HttpContext c) => { return await Register(c, "entUserInfo", "email", "20103"); });
app.MapPost("/internal_api/v1/orgUser/regMemberUserWithMobile", async (HttpContext c) => { return await Register(c, "userInfo", "mobile", "20104"); });

app.MapGet("/api/v1/user", (HttpContext c) =>
{
    lock (state)
    {
        var err = App(Q(c, "appKey"));
        if (err != null) return Fail(err);
        var user = state.UserByToken(Q(c, "access_token"));
        if (user == null) return Fail("20106");
        var orgs = state.Orgs.Values.Where(o => o.Members.Contains(user.UserId))
            .Select(o => new { orgId = o.OrgId, orgFullName = o.FullName }).ToArray();
        return Ok(new() { ["userId"] = user.UserId, ["orgListInfo"] = new { orgList = orgs } });
    }
});

app.MapPost("/api/v1/orgUser/createNewOrg", async (HttpContext c) =>
{
    var info = await PreJson(c, "entUserInfo");
    lock (state)
    {
        var err = App(Q(c, "appKey"));
        if (err != null) return Fail(err);
        var user = state.UserByToken(Q(c, "access_token"));
        if (user == null) return Fail("20106");
        string name = S(info, "orgFullName");
        if (name.Length > 100) return Fail("10003");
        if (state.Orgs.Values.Any(o => o.FullName == name)) return Fail("20231");
        var org = state.AddOrg(name);
        org.Members.Add(user.UserId);
        return Ok(new() { ["orgId"] = org.OrgId });
    }
});

app.MapPost("/special_api/v1/orgAddExistsUser", async (HttpContext c) =>
{
    var info = await PreJson(c, "orgUserInfo");
    lock (state)
    {
        var err = App(Q(c, "appKey"), Q(c, "appSecret"));
        if (err != null) return Fail(err);
        if (!state.Orgs.TryGetValue(S(info, "orgId"), out var org)) return Fail("20204");
        if (!state.Users.ContainsKey(S(info, "userId"))) return Fail("20106");
        if (org.Members.Contains(S(info, "userId"))) return Fail("20116");
        org.Members.Add(S(info, "userId"));
        return Ok();
    }
});

app.MapPost("/special_api/v1/orgUser/judgeUsersInOrg", (HttpContext c) =>
{
    lock (state)
    {
        var err = App(Q(c, "appKey"), Q(c, "appSecret"));
        if (err != null) return Fail(err);
        if (!state.Orgs.TryGetValue(Q(c, "orgId"), out var org)) return Fail("20204");
        var info = Q(c, "userIdList").Split(',', StringSplitOptions.RemoveEmptyEntries)
            .Select(id => new { userId = id, isInOrg = org.Members.Contains(id) }).ToArray();
        return Ok(new() { ["userInfo"] = info });
    }
});

IResult SetExternal(HttpContext c, bool byToken)
{
    lock (state)
    {
        var err = App(Q(c, "appKey"), Q(c, "appSecret"));
        if (err != null) return Fail(err);
        if (!state.Orgs.TryGetValue(Q(c, "orgId"), out var org)) return Fail("20204");
        if (byToken)
        {
            var user = state.UserByToken(Q(c, "access_token"));
            if (user == null) return Fail("20106");
            if (!org.Members.Contains(user.UserId)) return Fail("20123");
        }
        var external = JsonNode.Parse(Q(c, "external")) as JsonObject;
        if (external == null || external.Count == 0) return Fail("20238");
        foreach (var kv in external) org.External[kv.Key] = kv.Value?.ToString() ?? "";
        return Ok();
    }
}
app.MapPost("/api/v1/orgExternal/setOrgExternal", (HttpContext c) => SetExternal(c, true));
app.MapPost("/special_api/v1/orgExternal/setOrgExternalByApp", (HttpContext c) => SetExternal(c, false));

app.MapPost("/special_api/v1/orgExternal/findOrgExternalList", (HttpContext c) =>
{
    lock (state)
    {
        var err = App(Q(c, "appKey"), Q(c, "appSecret"));
        if (err != null) return Fail(err);
        var list = Q(c, "orgIdList").Split(',').Where(state.Orgs.ContainsKey)
            .Select(id => new { orgId = id, external = state.Orgs[id].External }).ToArray();
        return Ok(new() { ["orgExternalList"] = list });
    }
});

app.MapGet("/special_api/v1/organization/organizationUser", (HttpContext c) =>
{
    lock (state)
    {
        var err = App(Q(c, "appKey"), Q(c, "appSecret"));
        if (err != null) return Fail(err);
        if (!state.Orgs.TryGetValue(Q(c, "orgIdentify"), out var org)) return Fail("20204");
        if (Q(c, "orgType") != org.IdentityType) return Fail("20216");
        var users = org.Members.Select(id => state.Users[id]).Select(u => new
        {
            userId = u.UserId, name = u.Name, identify = u.Identify,
            email = u.Identify.Contains('@') ? u.Identify : "", mobile = u.Identify.Contains('@') ? "" : u.Identify
        }).ToArray();
        return Ok(new() { ["orgId"] = org.OrgId, ["users"] = users });
    }
});

app.MapPost("/special_api/v1/orgAddUser", async (HttpContext c) =>
{
    var form = Pairs(await Body(c));
    lock (state)
    {
        var err = App(form.GetValueOrDefault("appKey"), form.GetValueOrDefault("appSecret"));
        if (err != null) return Fail(err);
        if (form.GetValueOrDefault("originCode") != originCode) return Fail("20001");
        if (!state.Orgs.TryGetValue(form.GetValueOrDefault("orgId") ?? "", out var org)) return Fail("20204");
        var people = JsonNode.Parse(form.GetValueOrDefault("userInfoArrayList") ?? "[]").AsArray();
        if (people.Count > 50) return Fail("20024");
        var added = new List<object>();
        foreach (var p in people)
        {
            string identify = S(p, "mobile") != "" ? S(p, "mobile") : S(p, "email");
            var user = state.UserByIdentify(identify) ?? state.AddUser(identify, S(p, "name"));
            if (!org.Members.Contains(user.UserId)) org.Members.Add(user.UserId);
            added.Add(new { identify, userId = user.UserId });
        }
        return Ok(new() { ["users"] = added });
    }
});

app.MapPost("/special_api/v1/org/findOrgAccountByOrgIds", (HttpContext c) =>
{
    lock (state)
    {
        var err = App(Q(c, "appKey"), Q(c, "appSecret"));
        if (err != null) return Fail(err);
        var accounts = Q(c, "orgIds").Split(',').Where(state.Orgs.ContainsKey)
            .Select(id => new { orgId = id, orgAccount = state.Orgs[id].Account }).ToArray();
        return Ok(new() { ["orgAccounts"] = accounts });
    }
});

app.MapGet("/api/v1/authentication_code", (HttpContext c) =>
{
    lock (state)
    {
        var user = state.UserByToken(Q(c, "access_token"));
        if (user == null) return Fail("20106");
        string code = "ac-" + Guid.NewGuid().ToString("N");
        state.OAuthCodes[code] = user.UserId;
        return Ok(new() { ["auth_code"] = code });
    }
});

// CIA sign-in, reached through HttpApiCaller (form POST)
app.MapPost("/internal_api/authorizeByJsonp", async (HttpContext c) =>
{
    var form = Pairs(await Body(c));
    string callback = form.GetValueOrDefault("callback") ?? "callback";
    lock (state)
    {
        var err = Client(form.GetValueOrDefault("client_id"), null);
        object answer = err != null ? new { errorCode = err } : new { auth_code = state.NewAuthCode() };
        return Results.Text(callback + "(" + JsonSerializer.Serialize(answer, plain) + ");", "application/javascript; charset=utf-8", Encoding.UTF8);
    }
});

app.MapPost("/internal_api/authentication", async (HttpContext c) =>
{
    var form = Pairs(await Body(c));
    lock (state)
    {
        var err = Client(form.GetValueOrDefault("client_id"), form.GetValueOrDefault("client_secret") ?? "");
        if (err != null) return Json(new { errorCode = err });
        if (!state.AuthCodes.Remove(form.GetValueOrDefault("auth_code") ?? "")) return Json(new { errorCode = "25004" });
        var user = state.UserByIdentify(form.GetValueOrDefault("auth_username"));
        if (user == null) return Json(new { errorCode = "20119" });
        string wrong = state.CheckPassword(user, form.GetValueOrDefault("password"));
        if (wrong != null) return Json(new { errorCode = wrong });
        return Json(new { access_token = state.NewToken(user), user_id = user.UserId });
    }
});

app.MapPost("/oauth/token", async (HttpContext c) =>
{
    var form = Pairs(await Body(c));
    lock (state)
    {
        var err = Client(form.GetValueOrDefault("client_id"), form.GetValueOrDefault("client_secret") ?? "");
        if (err != null) return Json(new { errorCode = err });
        string code = form.GetValueOrDefault("code") ?? "";
        if (form.GetValueOrDefault("grant_type") != "authorization_code" || !state.OAuthCodes.Remove(code, out var userId))
            return Json(new { errorCode = "25004" });
        return Json(new { access_token = state.NewToken(state.Users[userId]), user_id = userId });
    }
});

// test-only: the registration code "sent" to an e-mail or mobile
app.MapGet("/stub/outbox", (HttpContext c) => { lock (state) return Results.Text(state.Outbox.GetValueOrDefault(Q(c, "identify")) ?? ""); });

// ================= subscriptions, store, orders, partners, serials =================
Sub NewSub(string version) => new Sub
{
    appId = appId, appName = "无限应用套餐", status = "1", license = "L" + appId, type = "1", authenticationType = "1",
    startDate = DateTime.Today.ToString("yyyy-MM-dd"), endDate = DateTime.Today.AddYears(1).ToString("yyyy-MM-dd"),
    authItems = new Dictionary<string, string> { ["version"] = version }
};

app.MapPost("/api/v1/subscribe/orgSubUnlimitedApp", (HttpContext c) =>
{
    lock (state)
    {
        var err = App(Q(c, "appKey"), Q(c, "appSecret"));
        if (err != null) return Fail(err);
        var param = JsonNode.Parse(Q(c, "param") is { Length: > 0 } p ? p : "{}");
        if (!state.Orgs.TryGetValue(S(param, "orgId"), out var org)) return Fail("20204");
        var user = state.UserByToken(Q(c, "access_token"));
        if (user == null || !org.Members.Contains(user.UserId)) return Fail("20123");
        if (org.Subs.Any(s => s.appId == appId && s.status == "1")) return Fail("20415");
        org.Subs.RemoveAll(s => s.appId == appId);
        org.Subs.Add(NewSub("1"));
        return Ok();
    }
});

app.MapPost("/special_api/v1/subscribe/cancelOrgSubscribedAppSpec", (HttpContext c) =>
{
    lock (state)
    {
        var err = App(Q(c, "appKey"), Q(c, "appSecret"));
        if (err != null) return Fail(err);
        if (!state.Orgs.TryGetValue(Q(c, "orgId"), out var org)) return Fail("20204");
        org.Subs.RemoveAll(s => s.appId == appId);
        return Ok();
    }
});

app.MapGet("/api/v1/subscribe/getOrgSubAppDetailInfo", (HttpContext c) =>
{
    lock (state)
    {
        var err = App(Q(c, "appKey"));
        if (err != null) return Fail(err);
        var user = state.UserByToken(Q(c, "access_token"));
        if (user == null) return Fail("20106");
        if (!state.Orgs.TryGetValue(Q(c, "orgId"), out var org) || !org.Members.Contains(user.UserId)) return Fail("20123");
        return Ok(new() { ["orgSubAppDetailInfo"] = JsonSerializer.Serialize(org.Subs, plain) });
    }
});

app.MapPost("/special_api/v1/subscribe/findOrgSubAppDetailInfoList", (HttpContext c) =>
{
    lock (state)
    {
        var err = App(Q(c, "appKey"), Q(c, "appSecret"));
        if (err != null) return Fail(err);
        var ids = Q(c, "appIds").Split(',');
        var list = Q(c, "orgIds").Split(',').Where(state.Orgs.ContainsKey).Select(id => new
        {
            orgId = id, orgSubAppDetailInfo = state.Orgs[id].Subs.Where(s => ids.Contains(s.appId)).ToArray()
        }).ToArray();
        return Ok(new() { ["orgSubAppDetailInfoList"] = list });
    }
});

// the app store: the body is the URL-encoded JSON of the fields
async Task<JsonNode> StoreBody(HttpContext c) => JsonNode.Parse(WebUtility.UrlDecode(await Body(c)));
IResult StoreFail(string key, string code, string msg) => Json(new Dictionary<string, object> { ["result"] = false, [key] = new { code, msg } });

app.MapPost("/api/v1/appstore/trialProduct", async (HttpContext c) =>
{
    var body = await StoreBody(c);
    lock (state)
    {
        if (S(body, "appKey") != appKey) return StoreFail("error", "1002", "无效的appKey");
        if (!products.Contains(S(body, "productId"))) return StoreFail("error", "4001", "应用不存在");
        var user = state.UserByToken(S(body, "access_token"));
        if (user == null) return StoreFail("error", "1005", "用户不存在");
        if (!state.Orgs.TryGetValue(S(body, "orgId"), out var org)) return StoreFail("error", "1001", "参数校验错误");
        var now = org.Products.GetValueOrDefault(S(body, "productId"));
        if (now == "paid") return StoreFail("error", "5010", "已经购买过该应用");
        if (now == "trial") return StoreFail("error", "5017", "试用中");
        org.Products[S(body, "productId")] = "trial";
        return Ok();
    }
});

app.MapPost("/api/v1/appstore/queryOrgProductInfo", async (HttpContext c) =>
{
    var body = await StoreBody(c);
    lock (state)
    {
        if (S(body, "appKey") != appKey) return StoreFail("value", "1002", "无效的appKey");
        if (state.UserByToken(S(body, "access_token")) == null) return StoreFail("value", "1005", "用户不存在");
        if (!state.Orgs.TryGetValue(S(body, "orgId"), out var org)) return StoreFail("value", "1001", "参数校验错误");
        var value = new Dictionary<string, object>();
        foreach (var id in JsonNode.Parse(S(body, "productIds")).AsArray().Select(n => n.ToString()))
        {
            if (!products.Contains(id)) return StoreFail("value", "4001", "产品不存在");
            var now = org.Products.GetValueOrDefault(id);
            value[id] = now == "paid" ? new Dictionary<string, object> { ["state"] = "1", ["useState"] = "1" }
                : now == "trial" ? new Dictionary<string, object> { ["state"] = "2", ["reasonType"] = 5, ["reasonMessage"] = "试用中" }
                : new Dictionary<string, object> { ["state"] = "null", ["reasonType"] = 1, ["reasonMessage"] = "未开通应用" };
        }
        return Ok(new() { ["value"] = value });
    }
});

app.MapPost("/api/v1/bss/searchOrders", async (HttpContext c) =>
{
    var form = Pairs(await Body(c));
    lock (state)
    {
        if (App(form.GetValueOrDefault("appKey"), form.GetValueOrDefault("appSecret")) != null) return StoreFail("value", "1002", "无效的appKey");
        var query = JsonNode.Parse(form.GetValueOrDefault("param") ?? "{}")?["queryParams"];
        var orders = state.Orgs.TryGetValue(S(query, "orgId"), out var org) && S(query, "appId") == appId ? org.Orders : new List<string>();
        var list = orders.Select(p => new { items = new[] { new { productId = p } } }).ToArray();
        return Ok(new() { ["value"] = new { resultList = list } });
    }
});

IResult PartnerOfSerial(HttpContext c)
{
    lock (state)
    {
        if (Q(c, "appKey") != appKey) return StoreFail("error", "1002", "无效的appKey");
        if (state.Leads.TryGetValue(Q(c, "productSn"), out var code))
            return Ok(new() { ["value"] = new { code, fullName = state.Partners[code] } });
        return StoreFail("error", "3001", "序列号没有对应的合作伙伴");
    }
}
app.MapGet("/api/v1/product/getPartnerBySn", PartnerOfSerial);

app.MapPost("/api/v1/partner/addBusiness", async (HttpContext c) =>
{
    var form = Pairs(await Body(c));
    lock (state)
    {
        if (form.GetValueOrDefault("appKey") != appKey) return StoreFail("error", "1002", "无效的appKey");
        JsonNode req;
        try { req = JsonNode.Parse(form.GetValueOrDefault("req") ?? ""); }
        catch (JsonException) { return StoreFail("error", "1001", "参数校验错误"); }
        string partner = S(req, "partnerCode");
        if (!state.Partners.ContainsKey(partner))
            return Json(new { result = true, error = new { code = "3002", msg = "合作伙伴不存在" } });
        state.Leads[S(req, "name")] = partner;
        return Json(new { result = true, error = new { } });
    }
});

app.MapPost("/internal/v1/cencProductActive/findCardNoBySn", (HttpContext c) =>
{
    lock (state)
    {
        if (App(H(c, "appKey"), H(c, "appSecret")) != null) return StoreFail("error", "1002", "无效的appKey");
        if (!state.Serials.TryGetValue(Q(c, "productSn"), out var serial)) return StoreFail("error", "3003", "序列号不存在");
        return Ok(new() { ["value"] = new { code = serial.CardNo, fullName = serial.Customer } });
    }
});

app.MapPost("/special/v2/order/queryCiaInfoByCardNo", (HttpContext c) =>
{
    lock (state)
    {
        if (App(Q(c, "appKey"), Q(c, "appSecret")) != null) return StoreFail("error", "1002", "无效的appKey");
        string cardNo = S(JsonNode.Parse(Q(c, "productSn") is { Length: > 0 } p ? p : "{}"), "cardNo");
        var serial = state.Serials.Values.FirstOrDefault(s => s.CardNo == cardNo);
        var org = serial == null ? null : state.Orgs.Values.FirstOrDefault(o => o.External.GetValueOrDefault("dogNum") == serial.Sn);
        if (org == null) return StoreFail("error", "3004", "卡号没有对应的企业");
        return Ok(new() { ["value"] = new { code = org.OrgId, fullName = org.FullName } });
    }
});

// test-only: paid state and orders that only a purchase would make
app.MapPost("/stub/subscription", (HttpContext c) =>
{
    lock (state)
    {
        var org = state.Orgs[Q(c, "orgId")];
        org.Subs.RemoveAll(s => s.appId == appId);
        var sub = NewSub(Q(c, "version"));
        if (c.Request.Query.ContainsKey("startDate")) { sub.startDate = Q(c, "startDate"); sub.endDate = Q(c, "endDate"); }
        org.Subs.Add(sub);
        return Results.Ok();
    }
});
app.MapPost("/stub/paid", (HttpContext c) => { lock (state) state.Orgs[Q(c, "orgId")].Products[Q(c, "productId")] = "paid"; return Results.Ok(); });
app.MapPost("/stub/order", (HttpContext c) => { lock (state) state.Orgs[Q(c, "orgId")].Orders.Add(Q(c, "productId")); return Results.Ok(); });

// ================= online accounting =================
IResult HkjFail(string code, string msg, int status = 200) => Json(new { code, msg }, status);
// the organisation named by the domain-name header, when the token header is a signed-in member's
Org HkjOrg(HttpContext c, out IResult fail)
{
    var user = state.UserByToken(H(c, "token"));
    var org = state.Orgs.Values.FirstOrDefault(o => o.Account == H(c, "domain-name"));
    fail = user == null ? HkjFail("token.invalid", "token无效") : org == null || !org.Members.Contains(user.UserId) ? HkjFail("org.notfound", "组织不存在") : null;
    return fail == null ? org : null;
}
Work TaskOf(Org org, string taskId) => state.Tasks.TryGetValue(taskId ?? "", out var t) && t.Org == org ? t : null;

IResult NewHkj(Dictionary<string, string> form, bool bind)
{
    lock (state)
    {
        if (App(form.GetValueOrDefault("appKey"), form.GetValueOrDefault("appSecret")) != null) return Json(new { result = false, errMsg = "appKey错误" });
        var user = state.UserByToken(form.GetValueOrDefault("accessToken"));
        if (user == null) return Json(new { result = false, errMsg = "accessToken无效" });
        if (!state.Orgs.TryGetValue(form.GetValueOrDefault("orgId") ?? "", out var org) || !org.Members.Contains(user.UserId))
            return Json(new { result = false, errMsg = "组织不存在" });
        if (!bind) org.Upgraded = true;
        return Json(new { result = true, addNewHkj = org.Upgraded ? "true" : "false" });
    }
}
app.MapPost("/hkjApp/upgradeNewHkj", async (HttpContext c) => { return NewHkj(Pairs(await Body(c)), false); });
app.MapPost("/hkjApp/changeTokenOrg", async (HttpContext c) => { return NewHkj(Pairs(await Body(c)), true); });

app.MapGet("/datatransfer/hkjApp/checkUpgrade", (HttpContext c) =>
{
    lock (state)
    {
        var org = HkjOrg(c, out var fail);
        if (org == null) return Json(new { success = false, code = "org.invalid", msg = "组织或token无效" });
        return Json(new { success = true, orginfo = new { orgId = org.OrgId, isAllowUpload = org.Upgraded } });
    }
});

app.MapGet("/datatransfer/openAccess/userBook/getOrgBookList", (HttpContext c) =>
{
    lock (state)
    {
        var org = HkjOrg(c, out var fail);
        if (org == null) return fail;
        return Json(org.Books.Select(b => new
        {
            isDefault = b.IsDefault,
            tenant = new { id = b.Id, code = b.Code, name = b.Name, enabledTimes = b.EnabledTimes, disabled = b.Disabled }
        }).ToArray());
    }
});

app.MapPost("/datatransfer/uploadTenant", async (HttpContext c) =>
{
    IFormFile file = null;
    try { file = (await c.Request.ReadFormAsync()).Files.FirstOrDefault(); } catch (InvalidDataException) { }
    var accounts = new List<SourceAccount>();
    try
    {
        using var zip = new ZipArchive(file?.OpenReadStream() ?? Stream.Null);
        foreach (var entry in zip.Entries)
        {
            using var reader = new StreamReader(entry.Open(), Encoding.UTF8);
            foreach (var line in reader.ReadToEnd().Split('\n').Select(l => l.Trim('\r')).Where(l => l.Contains('\t')))
                accounts.Add(new SourceAccount { Id = accounts.Count + 1, Code = line.Split('\t')[0], Name = line.Split('\t')[1] });
        }
    }
    catch (Exception) { return HkjFail("upload.e1001", "上传的文件不是zip文件"); }
    lock (state)
    {
        var org = HkjOrg(c, out var fail);
        if (org == null) return fail;
        if (!org.Upgraded) return HkjFail("upload.e1002", "组织未启用新版");
        var work = new Work { Id = "task-" + (state.Tasks.Count + 1), Org = org, Accounts = accounts, Step = 1 };
        state.Tasks[work.Id] = work;
        return Json(new { taskId = work.Id, fileName = file.FileName, accountCount = accounts.Count });
    }
});

app.MapPost("/datatransfer/buildTenant/build", async (HttpContext c) =>
{
    var body = JsonNode.Parse(await Body(c));
    lock (state)
    {
        var org = HkjOrg(c, out var fail);
        if (org == null) return HkjFail("tenant.e6100", "组织或token无效", 400);
        var work = TaskOf(org, S(body, "taskId"));
        if (work == null) return HkjFail("tenant.e6101", "任务不存在", 400);
        string name = S(body, "name");
        if (name.Length == 0) return HkjFail("tenant.e6102", "账套名称为空", 400);
        if (org.Books.Any(b => b.Name == name)) return HkjFail("tenant.e6105", "账套名称已存在", 400);
        var book = state.AddBook(org, name, S(body, "enabledTimes"));
        work.Book = book;
        work.Step = Math.Max(work.Step, 2);
        return Json(new { accountBook = new { id = book.Id, bookCode = book.Code, name = book.Name }, taskId = work.Id });
    }
});

string[] stepNames = { "", "uploaded", "built", "matched", "saved" };
app.MapGet("/datatransfer/buildTenant/acctgTransProgress", (HttpContext c) =>
{
    lock (state)
    {
        var org = HkjOrg(c, out var fail);
        if (org == null) return fail;
        var work = TaskOf(org, Q(c, "taskId"));
        if (work == null) return HkjFail("task.e7001", "任务不存在");
        return Json(new { status = true, statusCode = work.Step.ToString(), progress = (work.Step * 25).ToString(), data = stepNames[work.Step] });
    }
});

app.MapGet("/datatransfer/queryLatestResult", (HttpContext c) =>
{
    lock (state)
    {
        var org = HkjOrg(c, out var fail);
        if (org == null) return fail;
        var work = TaskOf(org, Q(c, "taskId"));
        if (work == null) return HkjFail("task.e7001", "任务不存在");
        return Json(new
        {
            taskStatus = work.Step == 4 ? "finished" : "running", currentStepNo = work.Step.ToString(),
            tenantId = work.Book?.Id ?? "", taskResult = work.Step == 4 ? "success" : stepNames[work.Step]
        });
    }
});

app.MapPost("/datatransfer/buildTenant/saveBalanceAndAcctgTrans", async (HttpContext c) =>
{
    var body = JsonNode.Parse(await Body(c));
    lock (state)
    {
        var org = HkjOrg(c, out var fail);
        if (org == null) return fail;
        var work = TaskOf(org, S(body, "taskId"));
        if (work == null || work.Book == null)
            return Json(new { result = new { status = false, data = work == null ? "任务不存在" : "账套未创建" } });
        work.Step = 4;
        return Json(new { result = new { status = true, data = $"已保存{work.Accounts.Count}个科目的余额和流水" } });
    }
});

// account mapping over the task's source accounts and its book's accounts
IResult MapFail(string msg) => Json(new { msg }, 400);
app.MapPost("/datatransfer/buildTenant/autoMatchGlAccount", async (HttpContext c) =>
{
    var body = JsonNode.Parse(await Body(c));
    lock (state)
    {
        var org = HkjOrg(c, out var fail);
        if (org == null) return MapFail("token无效");
        var work = TaskOf(org, S(body, "taskId"));
        if (work?.Book == null) return MapFail("任务不存在或账套未创建");
        int matched = 0;
        foreach (var a in work.Accounts.Where(a => a.Target == 0))
        {
            var target = work.Book.Accounts.FirstOrDefault(t => t.No == a.Code);
            if (target != null) { a.Target = target.Id; matched++; }
        }
        work.Step = Math.Max(work.Step, 3);
        string levels = string.Join("-", work.Accounts.Select(a => a.Code.Length).Distinct().OrderBy(l => l)
            .Aggregate(new List<int>(), (acc, l) => { acc.Add(l - acc.Sum()); return acc; }));
        return Json(new { msg = $"自动匹配{matched}个科目", codeLevel = levels });
    }
});

Work MapTask(HttpContext c, out IResult fail)
{
    var org = HkjOrg(c, out fail);
    var work = org == null ? null : TaskOf(org, Q(c, "taskId"));
    if (fail == null && work?.Book == null) fail = MapFail("任务不存在或账套未创建");
    return fail == null ? work : null;
}
app.MapGet("/datatransfer/buildTenant/getDtGlAccountMap", (HttpContext c) =>
{
    lock (state)
    {
        var work = MapTask(c, out var fail);
        if (work == null) return fail;
        return Json(work.Accounts.Where(a => a.Target != 0).Select(a =>
        {
            var t = work.Book.Accounts.First(x => x.Id == a.Target);
            return new { id = a.Id, no = a.Code, text = a.Name, isinit = "1", leaf = "1", pno = "", matchtext = t.No + " " + t.Text, financeSubjectId = t.Id };
        }).ToArray());
    }
});
app.MapGet("/datatransfer/buildTenant/getUnDtGlAccountMap", (HttpContext c) =>
{
    lock (state)
    {
        var work = MapTask(c, out var fail);
        if (work == null) return fail;
        return Json(work.Accounts.Where(a => a.Target == 0).Select(a => new { id = a.Id, unMatchText = a.Code + " " + a.Name }).ToArray());
    }
});

app.MapPost("/datatransfer/buildTenant/saveDtGlAccountMap", async (HttpContext c) =>
{
    string body = await Body(c);
    lock (state)
    {
        var work = MapTask(c, out var fail);
        if (work == null) return fail;
        JsonArray pairs;
        try { pairs = JsonNode.Parse(body).AsArray(); } catch (Exception) { return MapFail("映射格式错误"); }
        int count = 0;
        foreach (var p in pairs)
        {
            var a = work.Accounts.FirstOrDefault(x => x.Id.ToString() == S(p, "id"));
            var t = work.Book.Accounts.FirstOrDefault(x => x.Id.ToString() == S(p, "financeSubjectId"));
            if (a != null && t != null) { a.Target = t.Id; count++; }
        }
        return Json(new { successCount = count });
    }
});

Book HeaderBook(HttpContext c, out IResult fail)
{
    var org = HkjOrg(c, out fail);
    var book = org?.Books.FirstOrDefault(b => b.Id == H(c, "book-id"));
    if (fail == null && book == null) fail = MapFail("账套不存在");
    return fail == null ? book : null;
}
app.MapPost("/datatransfer/buildTenant/glaccount", async (HttpContext c) =>
{
    var body = JsonNode.Parse(await Body(c));
    lock (state)
    {
        var book = HeaderBook(c, out var fail);
        if (book == null) return fail;
        if (S(body, "no") == "" || book.Accounts.Any(a => a.No == S(body, "no"))) return MapFail("科目编码为空或已存在");
        var account = new BookAccount { Id = ++state.LastAccountId, No = S(body, "no"), Text = S(body, "text") };
        book.Accounts.Add(account);
        return Json(new { id = account.Id, no = account.No, text = account.Text });
    }
});
app.MapPost("/datatransfer/buildTenant/removeAccount", (HttpContext c) =>
{
    lock (state)
    {
        var book = HeaderBook(c, out var fail);
        if (book == null) return fail;
        if (book.Accounts.RemoveAll(a => a.Id.ToString() == Q(c, "id")) == 0) return MapFail("科目不存在");
        foreach (var w in state.Tasks.Values.Where(w => w.Book == book))
            foreach (var a in w.Accounts.Where(a => a.Target.ToString() == Q(c, "id"))) a.Target = 0;
        return Json(new { success = true });
    }
});

// a book token, then the book calls that need it as Bearer
app.MapGet("/accounting/{org}/{book}/token", (HttpContext c, string org, string book) =>
{
    lock (state)
    {
        var user = state.UserByToken(Q(c, "accessToken"));
        var o = state.Orgs.Values.FirstOrDefault(x => x.Account == org);
        if (user == null || o == null || !o.Members.Contains(user.UserId) || o.Books.All(b => b.Code != book))
            return Results.Text("无效的token或账套", statusCode: 401);
        string token = "bt-" + Guid.NewGuid().ToString("N");
        state.BookTokens[token] = org + "/" + book;
        return Results.Text(token);
    }
});
IResult BookCall(HttpContext c, string org, string book, Func<Org, Book, IResult> act)
{
    lock (state)
    {
        string auth = c.Request.Headers.Authorization.ToString();
        if (!auth.StartsWith("Bearer ") || state.BookTokens.GetValueOrDefault(auth[7..]) != org + "/" + book)
            return Json(new { success = false, message = "未授权" }, 401);
        var o = state.Orgs.Values.First(x => x.Account == org);
        var target = o.Books.FirstOrDefault(b => b.Id == Q(c, "id"));
        return target == null ? Json(new { success = false, message = "账套不存在" }, 404) : act(o, target);
    }
}
app.MapPut("/accounting/{org}/{book}/custom/accountBook/disabledStatus", (HttpContext c, string org, string book) =>
    BookCall(c, org, book, (o, b) => { b.Disabled = Q(c, "disabled") == "true"; return Json(new { success = true, id = b.Id, disabled = b.Disabled }); }));
app.MapDelete("/accounting/{org}/{book}/trans/accounting/accountBook", (HttpContext c, string org, string book) =>
    BookCall(c, org, book, (o, b) =>
    {
        if (b.IsDefault) return Json(new { success = false, message = "默认账套不能删除" }, 400);
        o.Books.Remove(b);
        return Json(new { success = true, id = b.Id });
    }));

app.Run();

// ================= state =================
class User { public string UserId, Identify, Name, Password; public bool Activated; public int Failures; }
class Sub
{
    public string appId { get; set; } public string appName { get; set; } public string status { get; set; }
    public string license { get; set; } public string type { get; set; } public string authenticationType { get; set; }
    public string startDate { get; set; } public string endDate { get; set; }
    public Dictionary<string, string> authItems { get; set; }
}
class BookAccount { public int Id; public string No, Text; }
class Book { public string Id, Code, Name, EnabledTimes; public bool Disabled, IsDefault; public List<BookAccount> Accounts = new(); }
class SourceAccount { public int Id, Target; public string Code, Name; }
class Work { public string Id; public Org Org; public Book Book; public List<SourceAccount> Accounts; public int Step; }
class Org
{
    public string OrgId, FullName, Account, IdentityType = "1";
    public bool Upgraded;
    public List<string> Members = new(), Orders = new();
    public Dictionary<string, string> External = new(), Products = new();
    public List<Sub> Subs = new();
    public List<Book> Books = new();
}
class Serial { public string Sn, CardNo, Customer; }

class State
{
    public Dictionary<string, User> Users = new();
    public Dictionary<string, string> Tokens = new(), Outbox = new(), OAuthCodes = new(), BookTokens = new();
    public HashSet<string> AuthCodes = new();
    public Dictionary<string, Org> Orgs = new();
    public Dictionary<string, string> Partners = new(), Leads = new();
    public Dictionary<string, Serial> Serials = new();
    public Dictionary<string, Work> Tasks = new();
    public int LastAccountId;
    int lastUser = 200000, lastOrg = 100000, lastBook = 500000;

    // the chart every new book starts with
    static readonly string[][] Chart =
    {
        new[] { "1001", "库存现金" }, new[] { "1002", "银行存款" }, new[] { "1122", "应收账款" },
        new[] { "2202", "应付账款" }, new[] { "4001", "实收资本" }, new[] { "6001", "主营业务收入" }
    };

    public void Seed(JsonNode seed)
    {
        foreach (var u in seed["users"].AsArray())
        {
            var user = AddUser(u["identify"].ToString(), u["name"].ToString());
            user.Password = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(u["password"].ToString()))).ToLowerInvariant();
            user.Activated = true;
        }
        foreach (var p in seed["partners"].AsArray()) Partners[p["code"].ToString()] = p["fullName"].ToString();
        foreach (var s in seed["serials"].AsArray())
            Serials[s["sn"].ToString()] = new Serial { Sn = s["sn"].ToString(), CardNo = s["cardNo"].ToString(), Customer = s["customer"].ToString() };
    }

    // five wrong passwords in a row lock the user out (20024)
    public string CheckPassword(User user, string password)
    {
        if (user.Failures >= 5) return "20024";
        if (user.Password == password) { user.Failures = 0; return null; }
        user.Failures++;
        return "20129";
    }

    public User UserByIdentify(string identify) => Users.Values.FirstOrDefault(u => u.Identify == identify);
    public User UserByToken(string token) => token != null && Tokens.TryGetValue(token, out var id) ? Users[id] : null;

    public User AddUser(string identify, string name)
    {
        var user = new User { UserId = (++lastUser).ToString(), Identify = identify, Name = name };
        Users[user.UserId] = user;
        return user;
    }

    public string NewToken(User user)
    {
        string token = "at-" + Guid.NewGuid().ToString("N");
        Tokens[token] = user.UserId;
        return token;
    }

    public string NewAuthCode()
    {
        string code = "cia-" + Guid.NewGuid().ToString("N");
        AuthCodes.Add(code);
        return code;
    }

    public Org AddOrg(string fullName)
    {
        var org = new Org { OrgId = (++lastOrg).ToString(), FullName = fullName };
        org.Account = "org" + org.OrgId;
        Orgs[org.OrgId] = org;
        return org;
    }

    public Book AddBook(Org org, string name, string enabledTimes)
    {
        var book = new Book
        {
            Id = (++lastBook).ToString(), Code = (org.Books.Count + 1).ToString("000"), Name = name,
            EnabledTimes = enabledTimes.Length > 0 ? enabledTimes : DateTime.Today.ToString("yyyy-MM"), IsDefault = org.Books.Count == 0
        };
        foreach (var a in Chart) book.Accounts.Add(new BookAccount { Id = ++LastAccountId, No = a[0], Text = a[1] });
        org.Books.Add(book);
        return book;
    }
}
