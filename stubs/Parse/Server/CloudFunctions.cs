// Stand-in for the game's Parse server: its cloud code, the 21 functions the game calls
// (ParseHelper.cs). Each answers plainly from the store and content.json, computed from the
// parameters it is sent; a refused call faults with a ParseException whose message the game shows.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Parse.Server
{
    public static partial class LocalServer
    {
        /// <summary>
        /// CallFunction looks the name up in the functions table and runs the handler inside Use
        /// with the store, passing an empty JObject when no parameters came. Most handlers first
        /// resolve the account through UserParameter. They then read and change the account itself,
        /// its section of store.States, or the PlayerData row named by its DataCode. Their tuning
        /// comes from store.content, with built-in defaults when a value is absent. League
        /// membership, boost offers and invitation codes are created the first time they are asked
        /// for and then kept in that state section.
        /// </summary>
        internal const string PlayerDataClass = "PlayerData";

        private delegate JToken CloudFunction(Store store, JObject parameters, string sessionToken);

        private static readonly Dictionary<string, CloudFunction> functions = new Dictionary<string, CloudFunction>
        {
            { "ChangeUserInfo", ChangeUserInfo },
            { "HighScore", HighScore },
            { "Install", Install },
            { "changePassword", ChangePassword },
            { "NewCheckForTimeDifference", NewCheckForTimeDifference },
            { "getServerTime", GetServerTime },
            { "GetBoostOffers", GetBoostOffers },
            { "TransactionValidation", TransactionValidation },
            { "leagueResultShown", LeagueResultShown },
            { "TryToBuyBoostOffer", TryToBuyBoostOffer },
            { "SeeBoostOffers", SeeBoostOffers },
            { "NewUpdate", NewUpdate },
            { "getLeagueType", GetLeagueType },
            { "getLeagueData", GetLeagueData },
            { "GetPrizeToken", GetPrizeToken },
            { "getInvitationSectionInfo", GetInvitationSectionInfo },
            { "getInvitationPrize", GetInvitationPrize },
            { "GetStoreInfo", GetStoreInfo },
            { "setInvitationCode", SetInvitationCode },
            { "BuyGem", BuyGem },
            { "BuyAvatar", BuyAvatar },
        };

        internal static JToken CallFunction(string name, JObject parameters, string sessionToken)
        {
            CloudFunction function;
            if (name == null || !functions.TryGetValue(name, out function))
                throw Error(ParseException.ErrorCode.ScriptFailed, "Invalid function: \"" + name + "\"");
            return Use(store => function(store, parameters ?? new JObject(), sessionToken));
        }

        #region Helpers

        private static double UnixNow()
        {
            return (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }

        private static ParseException Refuse(string message)
        {
            return Error(ParseException.ErrorCode.ScriptFailed, message);
        }

        private static string Json(JToken token)
        {
            return token.ToString(Formatting.None);
        }

        /// <summary>The account named by the "username" parameter (the session's account without one).</summary>
        private static JObject UserParameter(Store store, JObject parameters, string sessionToken)
        {
            JObject user = parameters["username"] != null
                ? FindUserBy(store, "username", (string)parameters["username"])
                : UserOfSession(store, sessionToken);
            if (user == null)
                throw Refuse("User not found.");
            return user;
        }

        private static JObject StateOf(Store store, JObject user)
        {
            return Section(store.States, (string)user["objectId"]);
        }

        private static JObject PlayerDataOf(Store store, JObject user)
        {
            string id = (string)user["DataCode"];
            var table = store.Classes[PlayerDataClass] as JObject;
            return string.IsNullOrEmpty(id) || table == null ? null : table[id] as JObject;
        }

        private static long GemsOf(Store store, JObject user)
        {
            JObject data = PlayerDataOf(store, user);
            return data == null || data["gem"] == null ? 0 : (long)data["gem"];
        }

        private static JObject ContentSection(Store store, string name)
        {
            return store.content[name] as JObject ?? new JObject();
        }

        private static int Int(JToken token, int fallback = 0)
        {
            return token == null || token.Type == JTokenType.Null ? fallback : Convert.ToInt32((double)token, CultureInfo.InvariantCulture);
        }

        #endregion

        #region Account

        private static JToken ChangeUserInfo(Store store, JObject parameters, string sessionToken)
        {
            JObject user = UserParameter(store, parameters, sessionToken);
            string newUsername = (string)parameters["newUsername"];
            string newRealname = (string)parameters["newRealname"];
            string newAvatar = (string)parameters["newAvatar"];

            if (!string.IsNullOrEmpty(newUsername) && newUsername != (string)user["username"])
            {
                if ((bool?)user["isUsernameChanged"] == true)
                    throw Refuse("The city name can be changed only once.");
                if (FindUserBy(store, "username", newUsername) != null)
                    throw Error(ParseException.ErrorCode.UsernameTaken, "Account already exists for this username.");
                user["username"] = newUsername;
                user["isUsernameChanged"] = true;
            }
            if (!string.IsNullOrEmpty(newRealname))
                user["realName"] = newRealname;
            if (!string.IsNullOrEmpty(newAvatar))
                user["avatar_name"] = newAvatar;
            Touch(user);
            return ToClient(user, "_User");
        }

        private static JToken ChangePassword(Store store, JObject parameters, string sessionToken)
        {
            JObject user = UserParameter(store, parameters, sessionToken);
            if ((string)user["UDID"] != (string)parameters["UDID"])
                throw Refuse("The password can be changed only on the account's own device.");
            string newPassword = (string)parameters["newPassword"];
            if (string.IsNullOrEmpty(newPassword))
                throw Error(ParseException.ErrorCode.PasswordMissing, "password is required.");
            SetPassword(user, newPassword);
            Touch(user);
            return ToClient(user, "_User");
        }

        private static JToken Install(Store store, JObject parameters, string sessionToken)
        {
            List(store.root, "installs").Add(new JObject { ["ip"] = parameters["ip"], ["time"] = Now() });
            return "Installed";
        }

        private static JToken HighScore(Store store, JObject parameters, string sessionToken)
        {
            JObject user = UserParameter(store, parameters, sessionToken);
            string game = (string)parameters["game"] ?? string.Empty;
            long score = parameters["score"] == null ? 0 : (long)parameters["score"];
            JObject highScores = Section(StateOf(store, user), "highScores");
            if (highScores[game] == null || (long)highScores[game] < score)
                highScores[game] = score;
            return ToClient(user, "_User");
        }

        private static JToken BuyAvatar(Store store, JObject parameters, string sessionToken)
        {
            JObject user = UserParameter(store, parameters, sessionToken);
            string avatarName = (string)parameters["avatarName"];
            if (string.IsNullOrEmpty(avatarName))
                throw Refuse("No avatar was named.");
            JArray avatars = List(user, "AvatarsCollection");
            if (!avatars.Any(a => (string)a == avatarName))
            {
                avatars.Add(avatarName);
                Touch(user);
            }
            return Json(avatars);
        }

        #endregion

        #region Time

        private static JToken GetServerTime(Store store, JObject parameters, string sessionToken)
        {
            return UnixNow();
        }

        /// <summary>True (a time cheat) when a time the client cached is ahead of the server's clock.</summary>
        private static JToken NewCheckForTimeDifference(Store store, JObject parameters, string sessionToken)
        {
            UserParameter(store, parameters, sessionToken);
            double now = UnixNow();
            foreach (double time in CachedTimes((string)parameters["data"]))
                if (time > now)
                    return true;
            return false;
        }

        private static IEnumerable<double> CachedTimes(string data)
        {
            var times = new List<double>();
            if (string.IsNullOrEmpty(data))
                return times;
            JToken token;
            try
            {
                token = JToken.Parse(data);
            }
            catch (JsonException)
            {
                // Not JSON: the times are the keys, numbers followed by ':'.
                foreach (Match key in Regex.Matches(data, @"(-?\d+(?:\.\d+)?(?:[eE][+-]?\d+)?)\s*""?\s*:"))
                    times.Add(double.Parse(key.Groups[1].Value, NumberStyles.Float, CultureInfo.InvariantCulture));
                return times;
            }
            double time;
            if (token is JObject map)
            {
                foreach (var property in map.Properties())
                    if (double.TryParse(property.Name, NumberStyles.Float, CultureInfo.InvariantCulture, out time))
                        times.Add(time);
            }
            else if (token is JArray list)
            {
                foreach (JToken item in list)
                {
                    JToken value = item is JObject pair ? (pair["Key"] ?? pair["key"]) : item;
                    if (value != null && double.TryParse(value.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out time))
                        times.Add(time);
                }
            }
            return times;
        }

        #endregion

        #region Boost offers

        private static JToken GetBoostOffers(Store store, JObject parameters, string sessionToken)
        {
            JObject user = UserParameter(store, parameters, sessionToken);
            JObject content = ContentSection(store, "boostOffers");
            double period = (double?)content["periodSeconds"] ?? 86400;
            double now = UnixNow();
            JObject state = StateOf(store, user);
            var offers = state["boostOffers"] as JObject;

            if (offers == null || now >= (double)offers["deliveredAt"] + period)
            {
                var names = (parameters["factoriesNames"] as JArray ?? new JArray()).Select(n => (string)n).ToList();
                var cards = new JArray();
                int nextName = 0;
                foreach (JObject card in (content["cards"] as JArray ?? new JArray()).OfType<JObject>())
                {
                    if (cards.Count >= Int(content["cardsCount"], 3))
                        break;
                    var offered = (JObject)card.DeepClone();
                    string targetName = (string)card["targetName"];
                    if (targetName == "*")
                    {
                        if (names.Count == 0)
                            continue;
                        offered["targetName"] = names[nextName++ % names.Count];
                    }
                    else if ((string)card["targetType"] == "FACTORY" && !names.Contains(targetName))
                    {
                        continue;
                    }
                    cards.Add(offered);
                }
                offers = new JObject { ["deliveredAt"] = now, ["isNew"] = true, ["cards"] = cards };
                state["boostOffers"] = offers;
            }

            return Json(new JObject
            {
                ["offersRemainingTime"] = (double)offers["deliveredAt"] + period - now,
                ["boostCardDatas"] = offers["cards"].DeepClone(),
                ["isNew"] = offers["isNew"].DeepClone(),
            });
        }

        private static JToken SeeBoostOffers(Store store, JObject parameters, string sessionToken)
        {
            JObject user = UserParameter(store, parameters, sessionToken);
            var offers = StateOf(store, user)["boostOffers"] as JObject;
            if (offers != null)
                offers["isNew"] = false;
            return true;
        }

        /// <summary>Refuses an expired offer, an exhausted card or too little shemsh; else spends them.</summary>
        private static JToken TryToBuyBoostOffer(Store store, JObject parameters, string sessionToken)
        {
            JObject user = UserParameter(store, parameters, sessionToken);
            double period = (double?)ContentSection(store, "boostOffers")["periodSeconds"] ?? 86400;
            var offers = StateOf(store, user)["boostOffers"] as JObject;
            if (offers == null || UnixNow() >= (double)offers["deliveredAt"] + period)
                throw Refuse("The offers have expired.");
            int index = Int(parameters["index"], -1);
            var cards = (JArray)offers["cards"];
            if (index < 0 || index >= cards.Count)
                throw Refuse("There is no such offer.");
            var card = (JObject)cards[index];
            if (Int(card["count"]) <= 0)
                throw Refuse("This offer is sold out.");

            JObject data = PlayerDataOf(store, user);
            int shemsh = 0;
            if (data != null)
                int.TryParse((string)data["shemsh"], NumberStyles.Integer, CultureInfo.InvariantCulture, out shemsh);
            int price = Int(card["shemsh"]);
            if (shemsh < price)
                throw Refuse("Not enough shemsh.");
            if (data != null)
            {
                data["shemsh"] = (shemsh - price).ToString(CultureInfo.InvariantCulture);
                Touch(data);
            }
            card["count"] = Int(card["count"]) - 1;
            return Json(new JObject { ["index"] = index });
        }

        #endregion

        #region Store

        private static JToken TransactionValidation(Store store, JObject parameters, string sessionToken)
        {
            // Valid only for a receipt the market (the billing stand-in) issued for a paid purchase, once.
            return Soomla.Store.SoomlaStore.ConsumeReceipt((string)parameters["receipt"]);
        }

        private static JToken GetStoreInfo(Store store, JObject parameters, string sessionToken)
        {
            UserParameter(store, parameters, sessionToken);
            JObject config = ContentSection(store, "config");
            return Json(new JObject
            {
                ["discountPercentage"] = Int(config["discountPercentage"]),
                ["prices"] = Json(store.content["prices"] ?? new JObject { ["packs"] = new JObject() }),
            });
        }

        /// <summary>Adds the gems when the money sent covers the server's price for them.</summary>
        private static JToken BuyGem(Store store, JObject parameters, string sessionToken)
        {
            JObject user = UserParameter(store, parameters, sessionToken);
            int addedGem = Int(parameters["addedGem"]);
            double money = parameters["money"] == null ? 0 : (double)parameters["money"];
            if (addedGem <= 0)
                throw Refuse("No gems were asked for.");
            JObject data = PlayerDataOf(store, user);
            if (data == null)
                throw Refuse("The player's data is not on the server yet.");
            long gems = data["gem"] == null ? 0 : (long)data["gem"];
            double price = GemPrice(ContentSection(store, "gemPrice"), (int)gems, addedGem);
            if (money < price)
                throw Refuse("Not enough money.");
            gems += addedGem;
            data["gem"] = gems;
            Touch(data);
            return Json(new JObject { ["totalGem"] = gems, ["spentMoney"] = price });
        }

        private static double GemPrice(JObject content, int currentGems, int addedGems)
        {
            double price = 0;
            for (int i = 1; i <= addedGems; i++)
                price += NthGemPrice(content, currentGems + i);
            return price;
        }

        /// <summary>Same arithmetic (float exponent) as the game's FormulaManager.GemPrice.</summary>
        private static double NthGemPrice(JObject content, int nthGem)
        {
            float baseCost = (float)((double?)content["base"] ?? 1.05);
            float exponent = (float)((double?)content["start"] ?? 190);
            int previous = 0;
            foreach (JObject step in (content["steps"] as JArray ?? new JArray()).OfType<JObject>())
            {
                int upTo = Int(step["upTo"]);
                float perGem = (float)(double)step["perGem"];
                if (nthGem < upTo)
                    return Math.Pow(baseCost, exponent + (nthGem - previous) * perGem);
                exponent += (upTo - previous) * perGem;
                previous = upTo;
            }
            return Math.Pow(baseCost, exponent);
        }

        #endregion

        #region Leagues and prize tokens

        private static JObject LeagueContent(Store store)
        {
            return ContentSection(store, "league");
        }

        private static List<JObject> Leagues(Store store)
        {
            return (LeagueContent(store)["leagues"] as JArray ?? new JArray()).OfType<JObject>().ToList();
        }

        private static long Period(Store store, out double end)
        {
            JObject league = LeagueContent(store);
            double length = (double?)league["periodSeconds"] ?? 604800;
            double epoch = (double?)league["epochUnix"] ?? 0;
            long period = (long)Math.Floor((UnixNow() - epoch) / length);
            end = epoch + (period + 1) * length;
            return period;
        }

        /// <summary>The highest league whose minGems the gems reach; null below the first.</summary>
        private static JObject LeagueFor(Store store, long gems)
        {
            JObject found = null;
            foreach (JObject league in Leagues(store))
                if (gems >= Int(league["minGems"]))
                    found = league;
            return found;
        }

        /// <summary>
        /// The league a player plays in this period: fixed the first time he is seen in it, from his
        /// gems then. Players without gems are in no league.
        /// </summary>
        private static string RecordLeague(Store store, JObject user)
        {
            double end;
            string period = Period(store, out end).ToString(CultureInfo.InvariantCulture);
            JObject leagues = Section(StateOf(store, user), "leagues");
            if (leagues[period] == null)
            {
                JObject league = LeagueFor(store, GemsOf(store, user));
                if (league == null)
                    return null;
                leagues[period] = (string)league["name"];
            }
            return (string)leagues[period];
        }

        /// <summary>The players of a league in a period, best first (gems, then name).</summary>
        private static List<JObject> Members(Store store, string period, string leagueName)
        {
            return store.Users.Properties().Select(p => (JObject)p.Value)
                .Where(u => (string)((StateOf(store, u)["leagues"] as JObject)?[period]) == leagueName)
                .OrderByDescending(u => GemsOf(store, u))
                .ThenBy(u => (string)u["username"], StringComparer.Ordinal)
                .ToList();
        }

        private static JToken GetLeagueType(Store store, JObject parameters, string sessionToken)
        {
            JObject user = UserParameter(store, parameters, sessionToken);
            string league = RecordLeague(store, user);
            if (league == null)
                throw Refuse("The player has no league gems yet.");
            double end;
            return league + "#" + Period(store, out end).ToString(CultureInfo.InvariantCulture);
        }

        private static JObject RankInfo(Store store, JObject user, int rank, JToken status)
        {
            JObject data = PlayerDataOf(store, user);
            string population = data == null ? null : (string)data["population"];
            return new JObject
            {
                ["username"] = user["username"],
                ["avatar"] = (string)user["avatar_name"] ?? string.Empty,
                ["gemCount"] = GemsOf(store, user),
                ["rank"] = rank,
                ["status"] = status,
                ["population"] = string.IsNullOrEmpty(population) ? "0" : population,
            };
        }

        private static JToken GetLeagueData(Store store, JObject parameters, string sessionToken)
        {
            JObject user = UserParameter(store, parameters, sessionToken);
            RecordLeague(store, user);
            string leagueType = (string)parameters["leagueType"] ?? string.Empty;
            string name = leagueType.Contains('#') ? leagueType.Substring(0, leagueType.IndexOf('#')) : leagueType;
            List<JObject> leagues = Leagues(store);
            int position = leagues.FindIndex(l => (string)l["name"] == name);
            if (position < 0)
                throw Refuse("Unknown league.");
            JObject nextLeague = position + 1 < leagues.Count ? leagues[position + 1] : null;

            double end;
            long period = Period(store, out end);
            string periodKey = period.ToString(CultureInfo.InvariantCulture);

            var leagueData = new JArray();
            int rank = 0;
            foreach (JObject member in Members(store, periodKey, name))
            {
                // RAISE: already has the gems of the next league, so he goes up when the period closes.
                bool rises = nextLeague != null && GemsOf(store, member) >= Int(nextLeague["minGems"]);
                leagueData.Add(RankInfo(store, member, ++rank, rises ? "RAISE" : "STAY"));
            }

            var topData = new JArray();
            rank = 0;
            foreach (JObject top in store.Users.Properties().Select(p => (JObject)p.Value)
                .Where(u => GemsOf(store, u) > 0)
                .OrderByDescending(u => GemsOf(store, u))
                .ThenBy(u => (string)u["username"], StringComparer.Ordinal)
                .Take(Int(LeagueContent(store)["topCount"], 10)))
                topData.Add(RankInfo(store, top, ++rank, "STAY"));

            var rewards = new JObject();
            foreach (JObject league in leagues)
                rewards[(string)league["name"]] = Int(league["reward"]);

            return Json(new JObject
            {
                ["leagueClosed"] = false,
                ["leagueData"] = leagueData,
                ["topData"] = topData,
                ["leagueType"] = name + "#" + periodKey,
                ["reward"] = Int(leagues[position]["reward"]),
                ["rewards"] = rewards,
                ["timeRemaining"] = end - UnixNow(),
            });
        }

        /// <summary>
        /// The result of the last closed period the player played, once: his rank there, the league
        /// his gems reach now, the reward of the league he left when he went up, a prize token for
        /// the best ranks. A promotion stays pending until leagueResultShown, which the game sends at its
        /// chest; a result without a chest (Stay, Failed) is delivered once.
        /// </summary>
        private static string LeagueResult(Store store, JObject user)
        {
            JObject state = StateOf(store, user);
            if (state["leagueResult"] != null)
                return (string)state["leagueResult"];

            double end;
            long current = Period(store, out end);
            JObject leagues = Section(state, "leagues");
            long closed = -1;
            foreach (var property in leagues.Properties())
            {
                long period = long.Parse(property.Name, CultureInfo.InvariantCulture);
                if (period < current && period > closed && period > ((long?)state["leagueResultPeriod"] ?? -1))
                    closed = period;
            }
            if (closed < 0)
                return string.Empty;

            string closedKey = closed.ToString(CultureInfo.InvariantCulture);
            string oldName = (string)leagues[closedKey];
            List<JObject> order = Leagues(store);
            int oldPosition = order.FindIndex(l => (string)l["name"] == oldName);
            JObject newLeague = LeagueFor(store, GemsOf(store, user));
            int newPosition = newLeague == null ? -1 : order.IndexOf(newLeague);
            int rank = Members(store, closedKey, oldName).IndexOf(user) + 1;

            JToken outcome = newPosition > oldPosition ? (JToken)2 : newPosition == oldPosition ? (JToken)"Stay" : (JToken)"Failed";
            int tokenCount = rank >= 1 && rank <= Int(LeagueContent(store)["tokenRanks"], 1) ? 1 : 0;
            AddTokens(store, state, tokenCount, closedKey);

            string result = Json(new JObject
            {
                ["shemsh"] = newPosition > oldPosition && oldPosition >= 0 ? Int(order[oldPosition]["reward"]) : 0,
                ["previousRank"] = rank,
                ["tokenCount"] = tokenCount,
                ["oldLeague"] = oldName,
                ["newLeague"] = newLeague == null ? oldName : (string)newLeague["name"],
                ["state"] = outcome,
            });
            if (newPosition > oldPosition)
                state["leagueResult"] = result;
            state["leagueResultPeriod"] = closed;
            return result;
        }

        /// <summary>Adds count prize tokens of the period to the player's tokens.</summary>
        private static void AddTokens(Store store, JObject state, int count, string periodKey)
        {
            JArray tokens = List(state, "tokens");
            string prefix = (string)ContentSection(store, "prize")["tokenPrefix"] ?? "T";
            for (int i = 0; i < count; i++)
                tokens.Add(prefix + "-" + periodKey + "-" + Convert.ToHexString(RandomNumberGenerator.GetBytes(3)));
        }

        /// <summary>The referral tickets the prize window shows: added to the prize tokens of the current period.</summary>
        private static void AddTickets(Store store, JObject state, string reward, int count)
        {
            double end;
            int tickets = Int(ContentSection(store, "referral")[reward]?["ticket"]) * count;
            AddTokens(store, state, tickets, Period(store, out end).ToString(CultureInfo.InvariantCulture));
        }

        private static JToken LeagueResultShown(Store store, JObject parameters, string sessionToken)
        {
            JObject user = UserParameter(store, parameters, sessionToken);
            StateOf(store, user).Remove("leagueResult");
            return "OK";
        }

        private static JToken GetPrizeToken(Store store, JObject parameters, string sessionToken)
        {
            JObject user = UserParameter(store, parameters, sessionToken);
            double end;
            Period(store, out end);
            return Json(new JObject
            {
                ["tokens"] = List(StateOf(store, user), "tokens").DeepClone(),
                ["prizeTime"] = end,
                ["prizeDescInfo"] = (string)ContentSection(store, "prize")["prizeDescInfo"] ?? string.Empty,
            });
        }

        #endregion

        #region Referral

        private static string InvitationCodeOf(Store store, JObject user)
        {
            JObject state = StateOf(store, user);
            if (state["invitationCode"] == null)
            {
                const string letters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
                string code;
                do
                {
                    code = string.Concat(Enumerable.Range(0, 6).Select(i => letters[RandomNumberGenerator.GetInt32(letters.Length)]));
                }
                while (OwnerOfCode(store, code) != null);
                state["invitationCode"] = code;
            }
            return (string)state["invitationCode"];
        }

        private static JObject OwnerOfCode(Store store, string code)
        {
            foreach (var property in store.States.Properties())
                if (string.Equals((string)property.Value["invitationCode"], code, StringComparison.OrdinalIgnoreCase))
                    return store.Users[property.Name] as JObject;
            return null;
        }

        private static int NewFollowers(JObject state)
        {
            return List(state, "followers").Count - Int(state["followersRewarded"]);
        }

        /// <summary>How many bonuses the formula (followers needed for the n-th bonus) gives that many followers.</summary>
        private static int BonusSteps(string formula, int followers)
        {
            int steps = 0;
            var table = new DataTable();
            // Whole followers, as the game counts them (it truncates the formula's value).
            while (followers >= (int)Convert.ToDouble(table.Compute(string.Format(CultureInfo.InvariantCulture, formula, steps + 1), null), CultureInfo.InvariantCulture))
                steps++;
            return steps;
        }

        private static JToken GetInvitationSectionInfo(Store store, JObject parameters, string sessionToken)
        {
            JObject user = UserParameter(store, parameters, sessionToken);
            JObject state = StateOf(store, user);
            JObject referral = ContentSection(store, "referral");
            return Json(new JObject
            {
                ["newFollowers"] = NewFollowers(state),
                ["followersCount"] = List(state, "followers").Count,
                ["invitationGiftUsed"] = state["invitedBy"] != null,
                ["invitationCode"] = InvitationCodeOf(store, user),
                ["bonusRewardFormula"] = (string)referral["bonusRewardFormula"] ?? "{0}*5",
                ["bonusReward"] = (referral["bonusReward"] ?? new JObject()).DeepClone(),
                ["invitationReward"] = (referral["invitationReward"] ?? new JObject()).DeepClone(),
                ["getInvitedReward"] = (referral["getInvitedReward"] ?? new JObject()).DeepClone(),
            });
        }

        private static JToken GetInvitationPrize(Store store, JObject parameters, string sessionToken)
        {
            JObject user = UserParameter(store, parameters, sessionToken);
            JObject state = StateOf(store, user);
            int newFollowers = NewFollowers(state);
            if (newFollowers <= 0)
                throw Refuse("There are no new followers.");
            int followers = List(state, "followers").Count;
            string formula = (string)ContentSection(store, "referral")["bonusRewardFormula"] ?? "{0}*5";
            AddTickets(store, state, "invitationReward", newFollowers);
            AddTickets(store, state, "bonusReward", BonusSteps(formula, followers) - BonusSteps(formula, followers - newFollowers));
            state["followersRewarded"] = followers;
            return "OK";
        }

        /// <summary>Links the player to the code's owner once; an unknown code, his own code or a second code is refused.</summary>
        private static JToken SetInvitationCode(Store store, JObject parameters, string sessionToken)
        {
            JObject user = UserParameter(store, parameters, sessionToken);
            JObject state = StateOf(store, user);
            string code = ((string)parameters["invitationCode"] ?? string.Empty).Trim();
            if (state["invitedBy"] != null)
                throw Refuse("An invitation code has already been used.");
            JObject owner = code.Length == 0 ? null : OwnerOfCode(store, code);
            if (owner == null)
                throw Refuse("The invitation code is not valid.");
            if (owner == user)
                throw Refuse("You can not use your own invitation code.");
            state["invitedBy"] = owner["objectId"];
            state["invitedFromDevice"] = parameters["UDID"];
            List(StateOf(store, owner), "followers").Add(user["objectId"]);
            AddTickets(store, state, "getInvitedReward", 1);
            return "OK";
        }

        #endregion

        #region Update queue

        /// <summary>PlayerUpdateInfo: what is pending for the player, each part an empty string when nothing is.</summary>
        private static JToken NewUpdate(Store store, JObject parameters, string sessionToken)
        {
            JObject user = UserParameter(store, parameters, sessionToken);
            JObject state = StateOf(store, user);

            string leagueResult = LeagueResult(store, user);
            RecordLeague(store, user);

            int newFollowers = NewFollowers(state);
            return Json(new JObject
            {
                ["inbox"] = UnreadLetters(store, state),
                ["dailyReward"] = DailyReward(store, state),
                ["leagueResult"] = leagueResult,
                ["followerPrize"] = newFollowers > 0 ? Json(new JObject { ["newFollowers"] = newFollowers }) : string.Empty,
                ["shopOffer"] = ShopOffer(store, state),
            });
        }

        /// <summary>The first letter the player has not had yet (the game shows one an update); it counts as read once delivered.</summary>
        private static string UnreadLetters(Store store, JObject state)
        {
            JArray read = List(state, "readLetters");
            var letters = new JArray();
            foreach (JObject letter in (store.content["inbox"] as JArray ?? new JArray()).OfType<JObject>())
            {
                if (read.Any(id => (long)id == Int(letter["id"])))
                    continue;
                var item = (JObject)letter.DeepClone();
                item["read"] = false;
                letters.Add(item);
                read.Add(Int(letter["id"]));
                break;
            }
            return letters.Count == 0 ? string.Empty : Json(letters);
        }

        /// <summary>
        /// Once a day (UTC): the next day of the streak, which restarts after its last day or after
        /// a missed day. Items up to that day are done.
        /// </summary>
        private static string DailyReward(Store store, JObject state)
        {
            var items = (store.content["dailyReward"] as JArray ?? new JArray()).OfType<JObject>().ToList();
            if (items.Count == 0)
                return string.Empty;
            DateTime today = DateTime.UtcNow.Date;
            string todayKey = today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            JObject daily = Section(state, "dailyReward");
            string last = (string)daily["lastDay"];
            if (last == todayKey)
                return string.Empty;
            int streak = Int(daily["streak"]);
            if (last == today.AddDays(-1).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) && streak < items.Count)
                streak++;
            else
                streak = 1;
            daily["lastDay"] = todayKey;
            daily["streak"] = streak;

            var result = new JArray();
            for (int i = 0; i < items.Count; i++)
                result.Add(new JObject { ["day"] = Int(items[i]["day"], i + 1), ["count"] = Int(items[i]["count"]), ["isDone"] = i < streak });
            return Json(result);
        }

        /// <summary>The content's offer while it runs for this player (from its first delivery); new only the first time.</summary>
        private static string ShopOffer(Store store, JObject state)
        {
            var offer = store.content["shopOffer"] as JObject;
            if (offer == null || string.IsNullOrEmpty((string)offer["key"]))
                return string.Empty;
            double now = UnixNow();
            bool isNew = state["shopOfferSince"] == null;
            if (isNew)
                state["shopOfferSince"] = now;
            double remaining = (double)state["shopOfferSince"] + ((double?)offer["durationSeconds"] ?? 0) - now;
            if (remaining <= 0)
                return string.Empty;
            return Json(new JObject
            {
                ["gem"] = Int(offer["gem"]),
                ["shemsh"] = Int(offer["shemsh"]),
                ["population"] = Int(offer["population"]),
                ["isNew"] = isNew,
                ["time"] = remaining,
                ["realMoney"] = (double?)offer["realMoney"] ?? 0,
                ["discountMoney"] = (double?)offer["discountMoney"] ?? 0,
                ["title"] = (string)offer["title"] ?? string.Empty,
                ["key"] = (string)offer["key"],
            });
        }

        #endregion
    }
}
