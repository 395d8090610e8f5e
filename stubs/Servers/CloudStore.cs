// Stand-in for the exhibition's cloud API server: its data and the work behind each call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace Servers
{
    /// <summary>
    /// The data file's tree, kept in memory and changed by the calls (nothing is written back), with
    /// the sessions, visits, chat groups, room members and messages. The HTTP server holds its lock
    /// around each call.
    /// </summary>
    public class CloudStore
    {
        private readonly JObject _data;
        private readonly string _baseUrl;
        private readonly string _uploadFolder;
        private readonly Dictionary<string, JObject> _tokens = new Dictionary<string, JObject>();
        private readonly List<JObject> _groups = new List<JObject>();

        /// <summary>
        /// Group id → SIP account id → whether it is a moderator, as the admin link and
        /// createchatgroup record them.
        /// </summary>
        public Dictionary<int, Dictionary<string, bool>> RoomMembers { get; } = new Dictionary<int, Dictionary<string, bool>>();
        public JArray Visits { get; } = new JArray();
        public JArray Messages { get; } = new JArray();
        public int SipReloads { get; private set; }

        /// <summary>
        /// The next this many chat messages are refused with "Invalid json", the reply on which the
        /// client sends again (set by the tests of that retry).
        /// </summary>
        public int InvalidJsonReplies { get; set; }

        /// <summary>
        /// Where every room and direct message taken is published; none when the program runs without the broker.
        /// </summary>
        public BrokerPublisher Broker { get; set; }

        public CloudStore(string dataFolder, string baseUrl, string uploadFolder)
        {
            _data = JObject.Parse(File.ReadAllText(Path.Combine(dataFolder, "data.json")));
            _baseUrl = baseUrl;
            _uploadFolder = uploadFolder;
            foreach (JValue value in _data.Descendants().OfType<JValue>().Where(v => v.Value is string s && s.StartsWith("files/")))
            {
                value.Value = baseUrl + value.Value;
            }

            foreach (JObject user in List("users"))
            {
                user["contacts"] = new JArray();
                user["inventory"] = new JArray();
            }

            foreach (JObject room in List("exhibitions").Concat(List("stands")))
            {
                _groups.Add(new JObject { ["id"] = room["Sip_groupId"], ["sip"] = room["Sip_number"], ["display_name"] = room["name"], ["owner_id"] = "", ["disabled"] = false });
            }
        }

        /// <summary>
        /// SIP user name, SIP password and account id of every user, for the SIP server's registrar.
        /// </summary>
        public IEnumerable<(string Username, string Password, string AccountId)> SipAccounts
        {
            get
            {
                lock (this)
                {
                    return List("users").Select(u => u["profile"]).Select(p => ((string)p["sip_username"], (string)p["sip_password"], (string)p["sip_account_id"])).ToList();
                }
            }
        }

        /// <summary>
        /// Whether a room number belongs to an exhibition, a stand or a chat group.
        /// </summary>
        public bool RoomExists(string roomNumber)
        {
            lock (this)
            {
                return _groups.Any(g => (string)g["sip"] == roomNumber);
            }
        }

        /// <summary>
        /// Whether the account was added to the group of the room number (admin link or
        /// createchatgroup), as the SIP conference server admits callers.
        /// </summary>
        public bool IsRoomMember(string accountId, string roomNumber)
        {
            lock (this)
            {
                JObject group = _groups.FirstOrDefault(g => (string)g["sip"] == roomNumber);
                return group != null && RoomMembers.TryGetValue((int)group["id"], out var members) && members.ContainsKey(accountId);
            }
        }

        /// <summary>
        /// Answers /api/{action}/ in the envelope that LanrolinCloudApiResponse reads.
        /// </summary>
        public JObject Api(string action, Func<string, string> arg, IFormFile file)
        {
            if (action == "token")
            {
                JObject account = List("users").FirstOrDefault(u => (string)u["login"] == arg("username"));
                if (account == null || (string)account["password"] != arg("password"))
                {
                    throw new Failure("Wrong login or password");
                }

                string token = Guid.NewGuid().ToString("N");
                _tokens[token] = account;
                Log($"{account["login"]} signed in");
                return Ok(new JObject { ["token"] = token });
            }

            if (!_tokens.TryGetValue(arg("access-token") ?? "", out JObject user))
            {
                throw new Failure("Invalid access token");
            }

            string login = (string)user["login"];
            JObject profile = (JObject)user["profile"];
            switch (action)
            {
                case "profile":
                    return Ok(profile);
                case "exhibitions":
                    return Ok(new JArray(user["exhibitions"].Select(id => Exhibition(Find("exhibitions", (int)id), user))));
                case "exhibitiondata":
                    JObject exhibition = Find("exhibitions", Int(arg("id")));
                    if (exhibition == null || !user["exhibitions"].Any(id => (int)id == (int)exhibition["id"]))
                    {
                        throw new Failure("Exhibition not found");
                    }
                    return Ok(Exhibition(exhibition, user));
                case "exhibitiondatabycode":
                    JObject invited = List("exhibitions").FirstOrDefault(e => (string)e["code"] == arg("code")) ?? throw new Failure("Exhibition was not found");
                    if (!user["exhibitions"].Any(id => (int)id == (int)invited["id"]))
                    {
                        ((JArray)user["exhibitions"]).Add(invited["id"]);
                        Log($"{login} invited to exhibition {invited["id"]} by code");
                    }
                    return Ok(Exhibition(invited, user));
                case "locationdata":
                    return Ok(Location(Get("locations", arg("id")), user));
                case "locationspots":
                    JObject location = Get("locations", arg("id"));
                    return Ok(new JArray(List("spots").Where(s => (int)s["location_id"] == (int)location["id"])));
                case "spotdata":
                    return Ok(Get("spots", arg("id")));
                case "spotstands":
                    JObject spot = Get("spots", arg("id"));
                    return Ok(new JArray(List("stands").Where(s => (int)s["spot_id"] == (int)spot["id"]).Select(s => Stand(s, user))));
                case "standdata":
                    return Ok(Stand(Get("stands", arg("id")), user));
                case "standgallerylist":
                case "standpodiumlist":
                    JObject stand = Get("stands", arg("id"));
                    return Ok(new JArray(List(action == "standgallerylist" ? "galleries" : "podiums").Where(g => (int)g["stand_id"] == (int)stand["id"])));
                case "standgallery":
                    return Ok(Get("galleries", arg("id"))["items"]);
                case "standpodium":
                    return Ok(Get("podiums", arg("id"))["items"]);
                case "addusercontact":
                    string contactId = arg("user_id");
                    if (!List("users").Any(u => (string)u["profile"]["user_id"] == contactId))
                    {
                        throw new Failure("User not found");
                    }
                    JArray contacts = (JArray)user["contacts"];
                    contacts.FirstOrDefault(c => (string)c["user_id"] == contactId)?.Remove();
                    contacts.Add(new JObject { ["user_id"] = contactId, ["label"] = arg("label"), ["comment"] = arg("comment") });
                    Log($"{login} added contact {contactId}");
                    return Ok(contacts);
                case "usercontacts":
                    return Ok(user["contacts"]);
                case "inventory":
                    return Ok(user["inventory"]);
                case "pickitem":
                    JObject item = List("items").FirstOrDefault(i => (string)i["uid"] == arg("uid")) ?? throw new Failure("Item not found");
                    JArray inventory = (JArray)user["inventory"];
                    JToken owned = inventory.FirstOrDefault(i => (string)i["uid"] == (string)item["uid"]);
                    if (owned == null)
                    {
                        owned = new JObject { ["id"] = item["id"], ["uid"] = item["uid"], ["name"] = item["name"], ["count"] = 0 };
                        inventory.Add(owned);
                    }
                    owned["count"] = (int)owned["count"] + 1;
                    Log($"{login} picked {item["uid"]}");
                    return Ok(inventory);
                case "updateavatar":
                    profile["avatar_data"] = arg("data");
                    Log($"{login} updated the avatar");
                    return Ok(null);
                case "visit":
                case "leave":
                    JObject visited = Get("exhibitions", arg("id"));
                    Visits.Add(new JObject { ["login"] = login, ["exhibition_id"] = visited["id"], ["action"] = action, ["time"] = DateTime.UtcNow });
                    Log($"{login} {(action == "visit" ? "entered" : "left")} exhibition {visited["id"]}");
                    return Ok(null);
                case "pushcontent":
                    return Ok(PushContent(arg, file, login));
                case "createchatgroup":
                    JObject created = new JObject
                    {
                        ["id"] = _groups.Max(g => (int)g["id"]) + 1,
                        ["sip"] = (_groups.Max(g => int.Parse((string)g["sip"])) + 1).ToString(),
                        ["display_name"] = arg("display_name"),
                        ["owner_id"] = arg("owner_id"),
                        ["disabled"] = false
                    };
                    _groups.Add(created);
                    AddMember((int)created["id"], arg("owner_id"), true);
                    Log($"{login} created chat group {created["id"]} with room {created["sip"]}");
                    // The client reads sip and id at the top of the reply.
                    JObject reply = Ok(created);
                    reply["sip"] = created["sip"];
                    reply["id"] = created["id"];
                    return reply;
                case "updatechatgroup":
                    JObject updated = Group(arg("id"));
                    updated["display_name"] = arg("display_name");
                    updated["owner_id"] = arg("owner_id");
                    updated["disabled"] = string.Equals(arg("disabled"), "true", StringComparison.OrdinalIgnoreCase);
                    Log($"{login} updated chat group {updated["id"]}");
                    return Ok(updated);
                case "getchatgroup":
                    JObject info = (JObject)Group(arg("id")).DeepClone();
                    RoomMembers.TryGetValue((int)info["id"], out var members);
                    info["members"] = new JArray((members ?? new Dictionary<string, bool>()).Select(m => new JObject { ["account_id"] = m.Key, ["is_moder"] = m.Value }));
                    return Ok(info);
                case "sendmessagetogroup":
                case "sendmessagetouser":
                    if (InvalidJsonReplies > 0)
                    {
                        InvalidJsonReplies--;
                        throw new Failure("Invalid json");
                    }

                    bool toGroup = action == "sendmessagetogroup";
                    string to = arg(toGroup ? "to_sip" : "to_login");
                    if (toGroup ? !_groups.Any(g => (string)g["sip"] == to) : !List("users").Any(u => (string)u["profile"]["sip_username"] == to))
                    {
                        throw new Failure(toGroup ? "Group not found" : "User not found");
                    }
                    return Ok(TakeMessage(arg("from_login"), to, arg("message"), toGroup, $"{profile["first_name"]} {profile["last_name"]}"));
                case "getmessagehistory":
                    string a = arg("account_a");
                    string b = arg("account_or_group_b");
                    var history = Messages.Where(m => (bool)m["is_group"]
                        ? (string)m["to"] == b
                        : ((string)m["from"] == a && (string)m["to"] == b) || ((string)m["from"] == b && (string)m["to"] == a)).ToList();
                    return Ok(new JArray(history.Skip(Math.Max(0, history.Count - Int(arg("limit"))))));
                default:
                    throw new Failure("Unknown method " + action, 404);
            }
        }

        /// <summary>
        /// Answers /admin/site/{action}: the SIP reload and room membership, without a token.
        /// </summary>
        public JObject Admin(string action, Func<string, string> arg)
        {
            switch (action)
            {
                case "testreloadsip":
                    SipReloads++;
                    Log("SIP reload asked");
                    return Ok(null);
                case "testaddaccounttogroup":
                    JObject group = Group(arg("group_id"));
                    AddMember((int)group["id"], arg("account_id"), arg("is_moder") == "true");
                    return Ok(null);
                default:
                    throw new Failure("Unknown method " + action, 404);
            }
        }

        /// <summary>
        /// Answers the catalog calls (catalog, categories/{id}, products/{id}, contents/{id}); an
        /// unknown id gets 404 with null data.
        /// </summary>
        public JObject Catalog(string[] path)
        {
            if (path.Length == 1 && path[0] == "catalog")
            {
                int top = (int)List("categories").First()["id"];
                return new JObject { ["data"] = new JObject { ["catalog"] = new JArray(List("categories").Where(c => (int)c["parent_category_id"] == top && (int)c["id"] != top)) } };
            }

            string list = path.Length == 2 && new[] { "categories", "products", "contents" }.Contains(path[0]) ? path[0] : throw new Failure("Unknown method", 404);
            return new JObject { ["data"] = Get(list, path[1], 404) };
        }

        /// <summary>
        /// Stores a file (or a catalog product's model or picture, by catalog_id) under the stand's
        /// slot: "present" in the gallery of that slot, "3d" in its podium, made when missing.
        /// </summary>
        private JObject PushContent(Func<string, string> arg, IFormFile file, string login)
        {
            string type = arg("type");
            string list = type == "present" ? "galleries" : type == "3d" ? "podiums" : throw new Failure("Unknown content type " + type);
            JObject stand = Get("stands", arg("stand_id"));
            int slot = Int(arg("slot"));
            JObject item = new JObject { ["name"] = arg("name"), ["description"] = arg("description") };
            if (file != null)
            {
                string fileName = $"{stand["id"]}-{slot}-{Guid.NewGuid().ToString("N").Substring(0, 8)}{Path.GetExtension(file.FileName)}";
                using (FileStream stream = File.Create(Path.Combine(_uploadFolder, fileName)))
                {
                    file.CopyTo(stream);
                }
                item["url"] = _baseUrl + "uploads/" + fileName;
            }
            else
            {
                JObject product = Find("products", Int(arg("catalog_id"))) ?? throw new Failure("Product not found");
                string mediaType = type == "3d" ? "Model" : "Image";
                JObject content = product["content"].Select(id => Find("contents", (int)id)).FirstOrDefault(c => (string)c["MediaType"] == mediaType)
                    ?? throw new Failure($"Product has no {mediaType.ToLower()}");
                item["url"] = content["url"];
                item["catalog_id"] = product["id"];
            }

            JArray slots = (JArray)_data[list];
            JObject holder = List(list).FirstOrDefault(g => (int)g["stand_id"] == (int)stand["id"] && (int)g["slot"] == slot);
            if (holder == null)
            {
                holder = new JObject { ["id"] = slots.Count == 0 ? 1 : List(list).Max(g => (int)g["id"]) + 1, ["stand_id"] = stand["id"], ["slot"] = slot, ["items"] = new JArray() };
                slots.Add(holder);
            }

            ((JArray)holder["items"]).Add(item);
            Log($"{login} pushed {item["url"]} to stand {stand["id"]} slot {slot}");
            return item;
        }

        /// <summary>
        /// The one place where a chat message is taken: kept for getmessagehistory and logged.
        /// Publishing it to the broker's message queue belongs here too.
        /// </summary>
        private JObject TakeMessage(string from, string to, string text, bool isGroup, string displayName)
        {
            JObject message = new JObject
            {
                ["from"] = from, ["to"] = to, ["timestamp"] = DateTime.UtcNow.ToString("o"), ["text"] = text, ["is_group"] = isGroup, ["displayName"] = displayName
            };
            Messages.Add(message);
            Broker?.PublishMessage(isGroup, to, displayName, from, text);
            Log($"message {from} → {to}: {text}");
            return message;
        }

        private void AddMember(int groupId, string accountId, bool isModerator)
        {
            if (!RoomMembers.TryGetValue(groupId, out var members))
            {
                members = new Dictionary<string, bool>();
                RoomMembers[groupId] = members;
            }

            members[accountId] = isModerator;
            Log($"account {accountId} in group {groupId}{(isModerator ? " as moderator" : "")}");
        }

        /// <summary>
        /// An exhibition as the given user sees it: the holding role, and the locations with
        /// their stands.
        /// </summary>
        private JObject Exhibition(JObject exhibition, JObject user)
        {
            JObject result = (JObject)exhibition.DeepClone();
            result.Remove("code");
            result["current_user_holding_id"] = user["holding_id"];
            result["current_user_role"] = user["role"];
            result["Locations"] = new JArray(List("locations").Where(l => (int)l["exhibition_id"] == (int)exhibition["id"]).Select(l => Location(l, user)));
            return result;
        }

        private JObject Location(JObject location, JObject user)
        {
            JObject result = (JObject)location.DeepClone();
            var spots = List("spots").Where(s => (int)s["location_id"] == (int)location["id"]).Select(s => (int)s["id"]).ToList();
            result["Stands"] = new JArray(List("stands").Where(s => spots.Contains((int)s["spot_id"])).Select(s => Stand(s, user)));
            return result;
        }

        private JObject Stand(JObject stand, JObject user)
        {
            JObject result = (JObject)stand.DeepClone();
            result["current_user_stand_admin"] = stand["admins"].Any(a => (string)a == (string)user["login"]);
            return result;
        }

        private JObject Group(string id)
        {
            return _groups.FirstOrDefault(g => (int)g["id"] == Int(id)) ?? throw new Failure("Group not found");
        }

        private IEnumerable<JObject> List(string name)
        {
            return _data[name].Children<JObject>();
        }

        private JObject Find(string list, int id)
        {
            return List(list).FirstOrDefault(o => (int)o["id"] == id);
        }

        /// <summary>
        /// Find, failing with "Stand not found", "Gallery not found" and the like when the id is
        /// unknown.
        /// </summary>
        private JObject Get(string list, string id, int statusCode = 200)
        {
            string what = list.EndsWith("ies") ? list.Substring(0, list.Length - 3) + "y" : list.Substring(0, list.Length - 1);
            return Find(list, Int(id)) ?? throw new Failure(char.ToUpper(what[0]) + what.Substring(1) + " not found", statusCode);
        }

        private static int Int(string text)
        {
            return int.TryParse(text, out int value) ? value : -1;
        }

        private static JObject Ok(JToken data)
        {
            return new JObject { ["status"] = true, ["data"] = data, ["message"] = null };
        }

        private static void Log(string text)
        {
            Console.WriteLine("[cloud] " + text);
        }

        /// <summary>
        /// A refused call: answered with status false and the message, with this HTTP status.
        /// </summary>
        public class Failure : Exception
        {
            public int StatusCode { get; private set; }

            public Failure(string message, int statusCode = 200) : base(message)
            {
                StatusCode = statusCode;
            }
        }
    }
}
