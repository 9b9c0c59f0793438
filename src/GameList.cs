/*
 * Holds the game list as a bindable collection of Game objects built from JSON. The JSON
 * constructor adds a Game for each entry under "games", then gives each game its entry from
 * "all_patch_vers", keyed by game ID. compare builds a list of only those games in a new JSON
 * payload whose gameId does not appear in an old payload. The finder methods split the games into
 * base games and DLC by whether each has a parent.
 */
using Caliburn.Micro;
using Jayrock.Json; /* for JsonObject */
using System;
using System.Collections.Generic;
using System.Linq;

namespace seldanix
{
    public class GameList : BindableCollection<Game>
    {
        
        public string jsonRequestData = "";
        public GameList()
        { 

        }

        public GameList(JsonObject jsonObj)
        {
            this.jsonRequestData = "";
            JsonArray gamelist = jsonObj["games"] as JsonArray;
            if (gamelist != null)
            {
                foreach (JsonObject iter in gamelist)
                {
                    this.Add(new Game(iter));
                }
            }
            JsonObject allVersObj = jsonObj["all_patch_vers"] as JsonObject;

            if(allVersObj!=null)
            {
            
                foreach (Game iter in this)
                {
                    // The lookup uses m_gameID and casts with as, so a value that is not an array
                    // reaches initPatchVerList as null.
                    JsonArray allVers=allVersObj[iter.m_gameID] as JsonArray;
                    iter.initPatchVerList(allVers);
                }
            }

        }

        /// <summary>
        /// 比已有列表与全新列表，保留其中全新的信息
        /// </summary>
        /// <param name="oldJsonData"></param>
        /// <param name="newJsonData"></param>
        /// <returns></returns>
        public static GameList compare(string oldJsonData, string newJsonData)
        {

            // Returns null only when the new payload has no games array; otherwise it returns a
            // list, possibly empty. Each entry is unwrapped with getGameObj first, so the Game is
            // built from the inner user_game or user_game_serial object, unlike in the JSON
            // constructor.
            GameList result = null;
            JsonArray resultJsonArray = compareJasonArray(oldJsonData, newJsonData);
            if (resultJsonArray != null)
            {
                result = new GameList();
                foreach (JsonObject gameObj in resultJsonArray)
                {
                    result.Add(new Game(getGameObj(gameObj)));
                }
            }

            return result;

        }

        /// <summary>
        /// Removes, in place from the new games array, each entry whose gameId matches an old
        /// entry, then returns what is left. The inner loop breaks right after Remove, so the
        /// changed array is not iterated further, and at most one new entry is removed per old
        /// game. An empty old string skips the comparison and returns every new game. For example,
        /// old ids {1,2} and new ids {2,3} return only the entry with id 3.
        /// </summary>
        private static JsonArray compareJasonArray(String oldJsonData, String newJsonData)
        {
            JsonObject allData = jsonHelp.convertJsonData(newJsonData);
            JsonArray newJsonArray = allData["games"] as JsonArray;

            if (oldJsonData != "")
            {

                JsonObject oldAllData = jsonHelp.convertJsonData(oldJsonData);
                JsonArray oldJsonArray = oldAllData["games"] as JsonArray;

                foreach (JsonObject oldGameJson in oldJsonArray)
                {
                    JsonObject oldGameObj = getGameObj(oldGameJson);
                    foreach (JsonObject gameJson in newJsonArray)
                    {
                        JsonObject newGameObj = getGameObj(gameJson);
                        if (newGameObj["gameId"].ToString() == oldGameObj["gameId"].ToString())
                        {
                            newJsonArray.Remove(gameJson);
                            break;
                        }

                    }

                }

            }
            return newJsonArray;
        }

        /// <summary>
        /// A game may be wrapped under user_game or, failing that, under user_game_serial; returns
        /// null when neither holds an object.
        /// </summary>
        private static JsonObject getGameObj(JsonObject gameJson)
        {
            JsonObject gameObj = gameJson["user_game"] as JsonObject;
            if (gameObj == null)
            {
                gameObj = gameJson["user_game_serial"] as JsonObject;

            }
            return gameObj;
        }


        public Game findGame(string gameID)
        {
            return this.FirstOrDefault(x => x.m_gameID == gameID);
        }

        /// <summary>
        /// A base game has no m_gameParent and a DLC has one. Both methods return lazy queries over
        /// the live collection, so they reflect later adds and removes.
        /// </summary>
        public IEnumerable<Game> getPureGameList()
        {
            return this.Where(x => x.m_gameParent == null);
        }

        public IEnumerable<Game> getDlcGameList()
        {
            return this.Where(x => x.m_gameParent !=null);
        }
     }
}
