/*
 * A bindable collection of News items. It is filled either once from a JSON string's game_news
 * array, or later by update, which queues a network fetch and appends whatever comes back.
 */
using Caliburn.Micro;
using Jayrock.Json;
using seldanix.Service;
using seldanix;

namespace seldanix
{
    public class NewsList : BindableCollection<News>
    {

        public string localJsonData = "";

        public NewsList()
        {
        }

        public NewsList(string jsonData)
        {
            JsonObject jsonObject = jsonHelp.convertJsonData(jsonData);
            JsonArray array = jsonObject["game_news"] as JsonArray;

            // When game_news is absent or is not an array, the `as` cast yields null and the list
            // stays empty.
            if(array!=null){

                for(int i=0;i<array.Length;i++){
                    JsonObject news  = array.GetObject(i);
                    this.Add(new News(news));
                }
            }
        }

        public void update(string gameId)
        {
            // Results are appended without clearing, so calling update twice for the same game
            // adds the items twice.
            App.httpSheduler.EnqueueNetworkJob(() =>
            {
                return HttpClient.getInstance().getNewsList(gameId);
            }
            , (operation) =>
            {
                // A failed fetch or a null result leaves the collection unchanged and reports
                // nothing.
                if (operation.Exception == null && operation.Result != null)
                {
                    foreach (News tempNews in operation.Result)
                    {
                        this.Add(tempNews);
                    }
                }
            });
        }

    }
}
