/*
 * Holds one game's achievement list and tracks which entries the current player has unlocked. The
 * list is filled from a JSON string by the constructor, or asynchronously by update. update queues
 * a network job for the game's achievements and, once that returns, a second job for the player's
 * unlocked ones, which it passes to activeGameAchievList. Unlocking marks matching items, swaps
 * their locked icon for the unlocked one and moves them to the front. warningInfo and extPlatform
 * raise PropertyChanged so bound views can show the platform and a binding prompt.
 */
using System;
using System.Linq;
using System.Windows;

using Caliburn.Micro;

using Ionic.Zip;
using Jayrock.Json;

using seldanix.Events;

namespace seldanix {
  public class GameAchievementList : BindableCollection<GameAchievement>, System.ComponentModel.INotifyPropertyChanged {
    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    private void NotifyPropertyChanged(String info) {
      if (PropertyChanged != null) {
        PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(info));
      }
    }

    public string jsonDataLocal = "";
    public GameAchievementList() {

    }

    public string ext_id;
    public string m_extPlatform;
    private string m_warningInfo;

    /// <summary>
    /// Reads the optional ext_platform field, then adds one GameAchievement per element of the
    /// achievements array, in array order.
    /// </summary>
    public GameAchievementList(string jsonData)
      : this() {
      JsonObject jsonDataObject = jsonHelp.convertJsonData(jsonData);
      if (jsonDataObject["ext_platform"] != null) {
        this.extPlatform = jsonDataObject["ext_platform"].ToString();
      }
      JsonArray achieveList = jsonDataObject["achievements"] as JsonArray;
      for (int i = 0; i < achieveList.Length; i++) {
        JsonObject jsonObject = achieveList.GetObject(i);
        this.Add(new GameAchievement(jsonObject));
      }
    }

    /// <summary>
    /// The player request is queued only inside the first callback, so unlock matching runs after
    /// the game's achievements are merged in. A null first result skips both the merge and the
    /// player request.
    /// </summary>
    public void update(string gameId) {
      App.httpSheduler.EnqueueNetworkJob(() => {
        return HttpClient.getInstance().getGameAchievements(gameId);
      }, operation => {
        if (operation.Result != null) {
          foreach (var temp in operation.Result) {
            // Merges by name: an achievement whose name is already listed is skipped, so repeated
            // updates add no duplicates.
            if (this.FirstOrDefault(x => x.name == temp.name) == null) {
              this.Add(temp);
            }
          }

          if (operation.Result.extPlatform != null) {
            this.extPlatform = operation.Result.extPlatform;
          }

          if (operation.Result.ext_id != null) {
            this.ext_id = operation.Result.ext_id;
          }

          // Unlike extPlatform and ext_id, warningInfo is overwritten even when the result holds
          // null.
          this.warningInfo = operation.Result.warningInfo;

          App.httpSheduler.EnqueueNetworkJob(() => {
            return HttpClient.getInstance().getPlayerAchievement(gameId);
          }, playerOperation => {
            this.activeGameAchievList(playerOperation.Result);
          });
        }
      });
    }

    public GameAchievement findGameAchieve(string gameID, string achieveName) {
      foreach (GameAchievement item in this) {
        if (item.game_id.ToString() == gameID && item.name == achieveName) {
          return item;
        }
      }
      return null;
    }

    /// <summary>
    /// Rebuilds unlock state from scratch: each item is reset to locked with its locked icon, then
    /// unlocked if an entry has the same game_id and name, taking that entry's createdTime. A null
    /// list changes nothing.
    /// </summary>
    public void activeGameAchievList(PlayerAchievementList playerAchievList) {
      if (playerAchievList != null) {
        if (playerAchievList.bindExtId != null) {
          this.ext_id = playerAchievList.bindExtId;
        } else {
          this.warningInfo = "您尚未绑定" + this.extPlatform + "平台的账号,马上去绑定吧！";
        }
        foreach (GameAchievement item in this) {
          item.statue = false;
          item.localImageUri = item.iconLockedUri;
          foreach (PlayerAchievement playerAchive in playerAchievList) {
            if (item.game_id == playerAchive.m_game_id && item.name == playerAchive.m_name) {
              item.statue = true;
              item.tempButtonState = false;
              item.localImageUri = item.iconUri;
              item.createdTime = playerAchive.m_createdTime;
              break;
            }
          }
        }
        // OrderByDescending on a bool puts true first and keeps the existing order within each
        // group, so [A locked, B unlocked, C unlocked] becomes [B, C, A]. Clearing and re-adding
        // lets bound views see the new order.
        var sorted = this.OrderByDescending(gameAchive => gameAchive.statue).ToList();
        this.Clear();
        foreach (var achieve in sorted) {
          this.Add(achieve);
        }
      }
    }

    /// <summary>
    /// warningInfo, extPlatform and ext_id are not carried over to the returned list.
    /// </summary>
    public GameAchievementList getActiveAchieveList() {
      GameAchievementList activeList = new GameAchievementList();
      foreach (GameAchievement item in this) {
        if (item.statue) {
          activeList.Add(item);
        }
      }
      return activeList;
    }


    /// <summary>
    /// Unlocks one achievement locally, stamped with the current time in the short 'g' format, and
    /// returns it, or null on no match; unlike the other overload it does not reorder.
    /// </summary>
    public GameAchievement activeGameAchievList(string gameID, string achieveName) {
      GameAchievement returnAchieve = null;
      foreach (GameAchievement item in this) {
        if (item.game_id.ToString() == gameID && item.name == achieveName) {
          item.statue = true;
          item.tempButtonState = false;
          item.createdTime = "解锁于： " + DateTime.Now.GetDateTimeFormats('g')[0];
          item.localImageUri = item.iconUri;
          returnAchieve = item;
          break;
        }
      }
      return returnAchieve;
    }

    public String warningInfo {
      set {
        if (value != m_warningInfo) {
          m_warningInfo = value;
          NotifyPropertyChanged("warningInfo");
        }
      }
      get {
        return m_warningInfo;
      }
    }

    public String extPlatform {
      set {
        if (value != m_extPlatform) {
          m_extPlatform = value;
          NotifyPropertyChanged("extPlatform");
        }
      }
      get {
        return m_extPlatform;
      }
    }

    /// <summary>
    /// Opens the server's user profile page as a store page through the event aggregator.
    /// </summary>
    public void BindingId() {
      IoC.Get<IEventAggregator>().Publish(new NavigateEvent(Properties.Settings.Default.railsServerUrl + "/user_auth/profile", PageType.StorePage));
    }
  }
}
