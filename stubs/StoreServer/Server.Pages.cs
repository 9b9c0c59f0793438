// Stand-in for the store's web site pages that the client's browser and links open (store home,
// game, cart, news, search, service, account pages, forum), written for this project: plain HTML
// pages computed from the data folder and the request's session.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Newtonsoft.Json.Linq;

namespace StoreServer
{
    public partial class Server
    {
        private IEnumerable<JObject> pageGames()
        {
            JToken games = Table("games")["games"];
            return games == null ? Enumerable.Empty<JObject>() : games.Children<JObject>();
        }

        private static string pageLink(string href, string text)
        {
            return "<a href=\"" + HttpUtility.HtmlAttributeEncode(href) + "\">" + HttpUtility.HtmlEncode(text) + "</a>";
        }

        private static string pageGameLink(JObject game)
        {
            return pageLink("/game/" + (string)game["gameId"], (string)game["gameName"]);
        }

        private IEnumerable<string> pageGameLinks(IEnumerable<string> gameIds)
        {
            return gameIds.Select(id => pageGames().FirstOrDefault(g => (string)g["gameId"] == id))
                .Where(g => g != null).Select(pageGameLink);
        }

        private static string pageText(string label, JToken value)
        {
            return HttpUtility.HtmlEncode(label + "：" + value);
        }

        [Route("GET", "/")]
        private void storePage(Call call)
        {
            SendPage(call, "商城", pageGames().Select(pageGameLink));
        }

        [Route("GET", "/game/{id}")]
        private void gamePage(Call call)
        {
            JObject game = pageGames().FirstOrDefault(g => (string)g["gameId"] == call.Args["id"]);
            if (game == null)
            {
                throw new HttpError(404, "没有这个游戏：" + call.Args["id"]);
            }
            List<string> items = new List<string> { pageText("英文名", game["gameEngName"]), pageText("评分", game["gameRating"]) };
            items.AddRange(pageGameLinks(new[] { (string)game["gameParent"] }).Select(l => "所属游戏：" + l));
            items.AddRange(pageGames().Where(g => (string)g["gameParent"] == (string)game["gameId"]).Select(g => "DLC：" + pageGameLink(g)));
            SendPage(call, (string)game["gameName"], items);
        }

        /// <summary>
        /// A page of the session's user; without a session it only asks to log in.
        /// </summary>
        private void pageForUser(Call call, string title, Func<JObject, IEnumerable<string>> items)
        {
            JObject user = SessionUser(call);
            SendPage(call, title, user == null ? new[] { "请先登录" } : items(user));
        }

        [Route("GET", "/cart")]
        private void cartPage(Call call)
        {
            pageForUser(call, "购物车", user =>
            {
                JToken cart = Table("carts")[(string)user["name"]];
                return pageGameLinks(cart == null ? new string[0] : cart.Values<string>());
            });
        }

        private IEnumerable<JObject> pageNews()
        {
            JToken news = Table("news")["news"];
            return news == null ? Enumerable.Empty<JObject>() : news.Children<JObject>();
        }

        private static string pageNewsDate(JObject news)
        {
            return DateTimeOffset.FromUnixTimeSeconds((long)news["date"]).ToLocalTime().ToString("yyyy-MM-dd");
        }

        [Route("GET", "/news")]
        private void newsListPage(Call call)
        {
            SendPage(call, "新闻", pageNews().Select(n => pageLink((string)n["link"], (string)n["title"]) + " " + pageNewsDate(n)));
        }

        [Route("GET", "/news/{id}")]
        private void newsPage(Call call)
        {
            JObject news = pageNews().FirstOrDefault(n => (string)n["id"] == call.Args["id"]);
            if (news == null)
            {
                throw new HttpError(404, "没有这条新闻：" + call.Args["id"]);
            }
            List<string> items = new List<string> { HttpUtility.HtmlEncode((string)news["summary"]), pageNewsDate(news) };
            items.AddRange(pageGameLinks(new[] { (string)news["gameId"] }));
            SendPage(call, (string)news["title"], items);
        }

        [Route("GET", "/search/node")]
        [Route("GET", "/search/node/{text}")]
        private void searchPage(Call call)
        {
            string text;
            call.Args.TryGetValue("text", out text);
            text = text ?? "";
            Func<JToken, bool> matches = name => ((string)name ?? "").IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
            SendPage(call, "搜索：" + text, pageGames().Where(g => matches(g["gameName"]) || matches(g["gameEngName"])).Select(pageGameLink));
        }

        [Route("GET", "/service")]
        private void servicePage(Call call)
        {
            SendPage(call, "客户服务", new[] { pageLink("/accounts/password/new", "找回密码"), pageLink("/setting/info", "个人信息"), pageLink("/forum", "论坛") });
        }

        [Route("GET", "/setting/info")]
        [Route("GET", "/user_auth/profile")]
        private void profilePage(Call call)
        {
            pageForUser(call, "个人信息", user => new[] { pageText("用户名", user["name"]), pageText("昵称", user["nickname"]),
                pageText("邮箱", user["email"]), pageText("性别", user["gender"]) });
        }

        [Route("GET", "/accounts/sign_up")]
        private void signUpPage(Call call)
        {
            SendPage(call, "注册账户", new[] { "用户名", "邮箱", "密码" });
        }

        [Route("GET", "/accounts/password/new")]
        private void passwordPage(Call call)
        {
            SendPage(call, "找回密码", new[] { "注册邮箱" });
        }

        [Route("GET", "/forum")]
        private void forumPage(Call call)
        {
            SendPage(call, "论坛", pageGames().Where(g => (string)g["gameParent"] == "0").Select(g => HttpUtility.HtmlEncode((string)g["gameName"])));
        }
    }
}
