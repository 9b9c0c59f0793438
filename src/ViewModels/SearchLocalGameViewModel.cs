/*
 * Runs a modal search for installed games. Once the view loads, it optionally refreshes the game
 * list, merges a base list with an optional incremental list keyed by _id, and then checks each
 * game in turn on the local work scheduler. Each step is queued as a job whose continuation starts
 * the next game, so progress, status text and the cancel flag are handled between games. Hits
 * collect in LocalGameSearchTempResult and are copied, without repeated paths, into
 * LocalGameSearchResultCollection for display. ConfirmResult adds the checked ones to the caller's
 * game collection and can queue a community-group request for them.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Jayrock.Json;

using Caliburn.Micro;

using seldanix.Models;
using seldanix.Views;
using seldanix.Framework;
using seldanix.addition;

namespace seldanix.ViewModels
{
    class SearchLocalGameViewModel : Screen
    {
        private String m_StatusDescription;
        private double m_WorkProgress;

        /// <summary>
        /// Set from the view through UserCancel and read only at the start of each search step, so
        /// a running search job finishes before the cancel prompt appears.
        /// </summary>
        private bool m_UserCanceled;
        private bool m_ShowSearchResult;
        private bool m_ChooseAll;
        private bool m_AssosiateCommunityGroup;
        /// <summary>
        /// The caller's game collection: confirmed games are added to it, and its paths decide
        /// which hits start checked.
        /// </summary>
        private ObservableCollection<LocalGame> m_OriginLocalGameCollection;
        /// <summary>
        /// Read-only wrapper over the caller's search directories, so it follows later changes to
        /// that collection; each r_path suggestion is tried under every directory in it.
        /// </summary>
        private ReadOnlyObservableCollection<LocalGameSearchDir> m_LocalGameSearchDirCollection;
        private ObservableCollection<LocalGame> m_LocalGameSearchResultCollection;

        public SearchLocalGameViewModel(ObservableCollection<LocalGame> lgc, ObservableCollection<LocalGameSearchDir> lgsdc)
        {
            DisplayName = "本地游戏搜索...";
            LocalGameSearchTempResult = new List<LocalGame>();
            m_OriginLocalGameCollection = lgc;
            m_LocalGameSearchDirCollection = new ReadOnlyObservableCollection<LocalGameSearchDir>(lgsdc);
            LocalGameSearchResultCollection = new ObservableCollection<LocalGame>();
            // Starts on the progress page, which sets m_ShowSearchResult to false.
            ShowSearchProcess = true;
            AssosiateCommunityGroup = true;
        }

        #region prop
        public String StatusDescription
        {
            get
            {
                return m_StatusDescription;
            }
            set
            {
                m_StatusDescription = value;
                NotifyOfPropertyChange(() => StatusDescription);
            }
        }

        public double WorkProgress
        {
            get
            {
                return m_WorkProgress;
            }
            set
            {
                m_WorkProgress = value;
                NotifyOfPropertyChange(() => WorkProgress);
            }
        }

        /// <summary>
        /// Raises no change notification; GameSearchProcedure polls the flag and clears it when the
        /// user declines to cancel.
        /// </summary>
        public bool UserCanceled
        {
            get
            {
                return m_UserCanceled;
            }
            set
            {
                m_UserCanceled = value;
            }
        }

        public void UserCancel()
        {
            m_UserCanceled = true;
        }

        /// <summary>
        /// Removes the WS_GROUP, WS_MAXIMIZEBOX and WS_SYSMENU styles from the native window, which
        /// drops the system menu and its close button. The list update starts only after that, so
        /// the search begins once the view exists.
        /// </summary>
        protected override void OnViewLoaded(object view)
        {
            Window window = GetView(null) as Window;
            var windowHandle = window.GetHandle();
            NativeMethods.UnsetWindowStyles(windowHandle, WindowStyles.WS_GROUP);
            NativeMethods.UnsetWindowStyles(windowHandle, WindowStyles.WS_MAXIMIZEBOX);
            NativeMethods.UnsetWindowStyles(windowHandle, WindowStyles.WS_SYSMENU);
            base.OnViewLoaded(view);
            GameListUpdateProcedure();
        }

        /// <summary>
        /// 显示搜索结果页面
        /// </summary>
        public bool ShowSearchResult
        {
            get
            {
                return m_ShowSearchResult;
            }
            set
            {
                m_ShowSearchResult = value;
                NotifyOfPropertyChange(() => ShowSearchResult);
                NotifyOfPropertyChange(() => ShowSearchProcess);
            }
        }

        /// <summary>
        /// 显示搜索页面
        /// </summary>
        public bool ShowSearchProcess
        {
            // Inverse of ShowSearchResult over the same field; either setter notifies both names
            // so the bindings for the two pages stay in step.
            get
            {
                return !m_ShowSearchResult;
            }
            set
            {
                m_ShowSearchResult = !value;
                NotifyOfPropertyChange(() => ShowSearchResult);
                NotifyOfPropertyChange(() => ShowSearchProcess);
            }
        }

        public bool ChooseAll
        {
            get
            {
                return m_ChooseAll;
            }
            // Copies the value onto every entry currently in the result list; entries added later
            // are not affected.
            set
            {
                m_ChooseAll = value;
                LocalGameSearchResultCollection.Apply(e => e.Checked = m_ChooseAll);
                NotifyOfPropertyChange(() => ChooseAll);
            }
        }

        public bool AssosiateCommunityGroup
        {
            get
            {
                return m_AssosiateCommunityGroup;
            }
            set
            {
                m_AssosiateCommunityGroup = value;
                NotifyOfPropertyChange(() => AssosiateCommunityGroup);
            }
        }

        /// <summary>
        /// Reads Checked from LocalGameSearchTempResult. The result list holds the same LocalGame
        /// instances, so checks made in the view apply here. A hit left out of the result list
        /// because its path repeats keeps whatever Checked value it already had.
        /// </summary>
        public void ConfirmResult()
        {
            LocalGameSearchTempResult.Apply(e =>
            {
                if (e.Checked)
                {
                    m_OriginLocalGameCollection.Add(e);
                }
            });
            (GetView(null) as Window).DialogResult = true;
            TryClose();
            if (AssosiateCommunityGroup)
            {
                // Queued on the HTTP scheduler, so the request runs after the dialog has already
                // closed.
                App.httpSheduler.EnqueueNetworkJob<bool>(() => {
                    // Only the games the user kept checked, as added above.
                    return HttpClient.getInstance().associateCommunityGroup(LocalGameSearchTempResult.Where(e => e.Checked).ToList()); 
                }, operation =>
                {
                    var result = operation.Result;
                });
            }
        }

        public void CancelResult()
        {
            if (MessageBoxResult.Yes == Microsoft.Windows.Controls.MessageBox.Show("确定取消？", "晨星客户端", MessageBoxButton.YesNo, MessageBoxImage.Question))
            {
                TryClose();
            }
        }
        #endregion

        /// <summary>
        /// Chains jobs on the local scheduler. The first job downloads a fresh game list only when
        /// the bDownloadLatestGameListFile setting is on. Its continuation queues the reading of
        /// the list files, and that job's continuation either reports an error and closes, or
        /// starts GameSearchProcedure at index 0.
        /// </summary>
        private void GameListUpdateProcedure()
        {
            //updating game list
            StatusDescription = "更新游戏列表...";
            App.localWorkSheduler.EnqueueNetworkJob(() =>
            {
                if (Properties.Settings.Default.bDownloadLatestGameListFile)
                {
                    HttpClient.getInstance().GetGameListJson();
                }
            }, op =>
            {
                StatusDescription = "读取游戏列表...";
                App.localWorkSheduler.EnqueueNetworkJob<Dictionary<String, JsonObject>>(() =>
                {
                    // Keyed by _id, so an entry in the incremental file replaces the base entry
                    // with the same _id; a repeated id within one file keeps its last entry.
                    Dictionary<String, JsonObject> result = new Dictionary<string, JsonObject>();
                    try
                    {
                        var objectJson = new JsonObject();
                        using (StreamReader sr_read = File.OpenText(UserDir.localGameListPathString))
                        {
                            JsonTextReader reader = new JsonTextReader(sr_read);
                            objectJson.Import(reader);
                        }
                        foreach (JsonObject o in (objectJson["games"] as JsonArray))
                        {
                            result[o["_id"] as String] = o;
                        }
                    }
                    catch (Exception)
                    {
                        // Any failure opening or parsing the base list, including a missing games
                        // array, becomes a FileNotFoundException, so the continuation shows its
                        // message under the plain error title.
                        throw new FileNotFoundException("本地游戏文件列表出错，该功能失效，请重装以修复。");
                    }
                    // The incremental list is optional: any failure here is ignored, and entries
                    // already merged before the failure stay in the dictionary.
                    try
                    {
                        var objectJson = new JsonObject();
                        using (StreamReader sr_read = File.OpenText(UserDir.localGameListIncPathString))
                        {
                            JsonTextReader reader = new JsonTextReader(sr_read);
                            objectJson.Import(reader);
                        }
                        foreach (JsonObject o in (objectJson["games"] as JsonArray))
                        {
                            result[o["_id"] as String] = o;
                        }
                    }
                    catch (Exception)
                    {
                        //no inc file, simply pass.
                    }
                    return result;
                },
                op1 =>
                {
                    // GetBaseException unwraps the job's exception so the FileNotFoundException
                    // thrown above is recognized; any other error gets the unknown-error title.
                    // Either way the dialog closes.
                    if (op1.Exception != null)
                    {
                        var exception = op1.Exception.GetBaseException();
                        if (exception is FileNotFoundException)
                            Microsoft.Windows.Controls.MessageBox.Show(exception.Message, "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                        else
                            Microsoft.Windows.Controls.MessageBox.Show(exception.Message, "未知错误", MessageBoxButton.OK, MessageBoxImage.Error);
                        TryClose();
                        return;
                    }
                    GameSearchProcedure(op1.Result.Values, 0);
                });
            });
        }

        /// <summary>
        /// Every hit from the search jobs, repeated paths included; both the display list and
        /// ConfirmResult read from it.
        /// </summary>
        public List<LocalGame> LocalGameSearchTempResult { get; set; }

        public ObservableCollection<LocalGame> LocalGameSearchResultCollection
        {
            get
            {
                return m_LocalGameSearchResultCollection;
            }
            set
            {
                m_LocalGameSearchResultCollection = value;
                NotifyOfPropertyChange(() => LocalGameSearchResultCollection);
            }
        }

        /// <summary>
        /// Handles one game per call and schedules the next call from a job continuation, so games
        /// are visited in order with one search job outstanding at a time. When index equals
        /// games.Count, including index 0 on an empty list, it switches to the result page instead.
        /// </summary>
        private void GameSearchProcedure(Dictionary<String, JsonObject>.ValueCollection games, int index)
        {
            if (UserCanceled)
            {
                // If the screen is no longer active, the chain simply stops without prompting.
                if (!this.IsActive)
                {
                    return;
                }
                if (MessageBoxResult.Yes == Microsoft.Windows.Controls.MessageBox.Show("确定取消？", "晨星客户端", MessageBoxButton.YesNo, MessageBoxImage.Exclamation))
                {
                    TryClose();
                    return;
                }
                // Declining the prompt clears the flag, and the search carries on with this game.
                UserCanceled = false;
            }
            if (index == games.Count)
            {
                //done
                try
                {
                    ShowSearchResult = true;
                    // Only the first hit for each path is shown. It starts checked unless the
                    // caller's collection already holds that path, so games already known appear
                    // unchecked.
                    foreach (var lg in LocalGameSearchTempResult)
                    {
                        //if already exist in add game list;
                        if (!LocalGameSearchResultCollection.Any(e => e.Path == lg.Path))
                        {
                            //if already exist in local game list
                            if (!m_OriginLocalGameCollection.Any(e => e.Path == lg.Path))
                            {
                                lg.Checked = true;
                            }
                            LocalGameSearchResultCollection.Add(lg);
                        }
                    }
                    return;
                }
                catch (Exception e) { Console.WriteLine(e.Message); }
            }
            var game = games.ElementAt(index);
            //update progress value
            WorkProgress = 10f + 90f * (index + 1) / games.Count;
            if (game == null || game["name"] == null || (game["name"] as String) == String.Empty)
            {
                // A game without a name is skipped through an empty job rather than a direct call,
                // so the next step still runs from a continuation instead of nesting on this
                // stack.
                App.localWorkSheduler.EnqueueNetworkJob(() => { }, op =>
                {
                    GameSearchProcedure(games, index + 1);
                });
                return;
            }
            StatusDescription = "搜索" + (game["name"] as String) + "...";
            // Checks three sources and adds a hit for each file that exists, so one game can yield
            // several hits. The sources are the registry value named in reg joined with reg.exe,
            // d_path under the download directory, and each r_path suggestion under every search
            // directory.
            App.localWorkSheduler.EnqueueNetworkJob(() =>
            {
                System.Threading.Thread.Sleep(0);
                JsonObject reg = game["reg"] as JsonObject;
                if (reg != null)
                {
                    try
                    {
                        string item = reg["item"] as String;
                        if (!String.IsNullOrWhiteSpace(item))
                        {
                            String value = RegistryHelper.GetRegistryValue(item, reg["value"] as String) as String;
                            String path = System.IO.Path.Combine(value, reg["exe"] as String);
                            if (!String.IsNullOrWhiteSpace(path) && System.IO.File.Exists(path))
                            {
                                LocalGameSearchTempResult.Add(new LocalGame(game["_id"] as String, game["name"] as String, path));
                            }
                        }
                    }
                    catch (Exception)
                    {
                        //注册表系结果匹配出错，搜索下一项
                    }
                }
                String v_path = game["d_path"] as String;
                if (v_path != null && v_path != String.Empty)
                {
                    String path = System.IO.Path.Combine(UserDir.downloadGameDir.FullName, v_path);
                    if (!String.IsNullOrWhiteSpace(path) && System.IO.File.Exists(path))
                    {
                        LocalGameSearchTempResult.Add(new LocalGame(game["_id"] as String, game["name"] as String, path));
                    }
                }
                JsonArray path_suggestion = game["r_path"] as JsonArray;
                if (path_suggestion != null)
                {
                    foreach (LocalGameSearchDir lgsd in m_LocalGameSearchDirCollection)
                    {
                        for (int i = 0; i < path_suggestion.Length; i++)
                        {
                            String suggest = path_suggestion.GetString(i);
                            if (suggest != null && suggest != String.Empty)
                            {
                                String path = System.IO.Path.Combine(lgsd.Path, suggest);
                                if (!String.IsNullOrWhiteSpace(path) && System.IO.File.Exists(path))
                                {
                                    LocalGameSearchTempResult.Add(new LocalGame(game["_id"] as String, game["name"] as String, path));
                                }
                            }
                        }
                    }
                }
            }, op =>
            {
                // Any exception that escapes the job ends the whole search: a message is shown and
                // the dialog closes.
                if (op.Exception != null)
                {
                    Microsoft.Windows.Controls.MessageBox.Show(op.Exception.GetBaseException().Message + "\n请重新尝试...", "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                    TryClose();
                    return;
                }
                GameSearchProcedure(games, index + 1);
            });
        }

        /// <summary>
        /// Gives one game the current ChooseAll value.
        /// </summary>
        private void CheckedChanged(LocalGame e)
        {
            e.Checked = m_ChooseAll;
        }
    }
}
