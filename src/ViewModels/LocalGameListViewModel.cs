/*
 * Backs the local games page, which keeps two observable lists: the games and the folders searched
 * for games. Each list is loaded from a binary file under UserDir.localGameDirInfo at construction
 * and rewritten whole on every change. A flag switches the page between the game list and the
 * folder list. StartSearch opens the search dialog with both lists so that it can add games
 * directly. The status line counts the games and is refreshed whenever that list changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;
using Caliburn.Micro;
using seldanix.DialogWindows;
using seldanix.Framework;
using seldanix.Models;
using seldanix.Properties;

namespace seldanix.ViewModels
{
    /// <summary>
    /// 本地游戏页面: the games added by hand or found by the search, and the folders that the search
    /// walks. Both lists live in LocalGameInfo and are saved on every change.
    /// </summary>
    class LocalGameListViewModel : Screen, IGameWorkSpace
    {
        /// <summary>
        /// Each file holds a BinaryFormatter-serialized List&lt;T&gt;, and load and save must agree
        /// on that shape.
        /// </summary>
        public static string localGameListFile = Path.Combine(UserDir.localGameDirInfo.ToString(), "localgames.dat");
        public static string localGameSearchDirFile = Path.Combine(UserDir.localGameDirInfo.ToString(), "searchdirs.dat");

        private bool m_ShowSearchDir;
        private String m_StatusText;

        public LocalGameListViewModel()
        {
            // The lists are filled before the handlers are attached, so loading them does not
            // trigger a save.
            LocalGameCollection = new ObservableCollection<LocalGame>(load<LocalGame>(localGameListFile));
            LocalGameSearchDirCollection = new ObservableCollection<LocalGameSearchDir>(load<LocalGameSearchDir>(localGameSearchDirFile));
            // An empty or missing folder file falls back to the default folder. This runs before
            // the save handler exists, so the default is not written until a later change.
            if (LocalGameSearchDirCollection.Count == 0)
            {
                ResetLocalGameSearchDir();
            }
            // Any change (add, remove, clear or replace) rewrites the whole game file and
            // refreshes the count.
            LocalGameCollection.CollectionChanged += (s, e) =>
            {
                save(LocalGameCollection, localGameListFile);
                updateStatusText();
            };
            // Folder changes are saved the same way but leave the status text alone.
            LocalGameSearchDirCollection.CollectionChanged += (s, e) => save(LocalGameSearchDirCollection, localGameSearchDirFile);
            updateStatusText();
        }

        #region prop
        public ObservableCollection<LocalGame> LocalGameCollection { get; private set; }

        public ObservableCollection<LocalGameSearchDir> LocalGameSearchDirCollection { get; private set; }

        /// <summary>
        /// 本地游戏列表页面
        /// </summary>
        public bool LocalGamePanel
        {
            // The two panel flags are always opposite. showSearchDir raises both so the view swaps
            // which panel is visible.
            get { return !m_ShowSearchDir; }
        }

        /// <summary>
        /// 搜索路径页面
        /// </summary>
        public bool SearchDirPanel
        {
            get { return m_ShowSearchDir; }
        }

        public String StatusText
        {
            get { return m_StatusText; }
            set
            {
                m_StatusText = value;
                NotifyOfPropertyChange(() => StatusText);
            }
        }

        /// <summary>
        /// Kept in application settings rather than the .dat files, and saved at once on every set.
        /// </summary>
        public bool DownloadAndUseLatestGameListFile
        {
            get { return Settings.Default.bDownloadLatestGameListFile; }
            set
            {
                Settings.Default.bDownloadLatestGameListFile = value;
                Settings.Default.Save();
                NotifyOfPropertyChange(() => DownloadAndUseLatestGameListFile);
            }
        }
        #endregion

        public void ToAutoSearch()
        {
            showSearchDir(true);
        }

        public void ToLocalGame()
        {
            showSearchDir(false);
        }

        public void AddLocalGame()
        {
            // Passing null opens the dialog for a new game.
            LocalGameCreateOrUpdate dialog = new LocalGameCreateOrUpdate(null);
            dialog.Owner = Window.GetWindow((DependencyObject)GetView());
            // The game is added only when the dialog returns true, so cancelling or closing it
            // changes nothing.
            if (dialog.ShowDialog() == true)
            {
                LocalGameCollection.Add(dialog.LocalGame);
            }
        }

        public void AddLocalGameSearchDir()
        {
            LocalGameSearchDirCreateOrUpdate dialog = new LocalGameSearchDirCreateOrUpdate(null);
            // The owner is the window holding this view; the cast expects GetView to return a
            // DependencyObject.
            dialog.Owner = Window.GetWindow((DependencyObject)GetView());
            if (dialog.ShowDialog() == true)
            {
                LocalGameSearchDirCollection.Add(dialog.SearchDir);
            }
        }

        /// <summary>
        /// 恢复默认搜索路径: the program's download folder.
        /// </summary>
        public void ResetLocalGameSearchDir()
        {
            // Clear then Add raise two change events, so once the handler is attached the folder
            // file is written twice.
            LocalGameSearchDirCollection.Clear();
            LocalGameSearchDirCollection.Add(new LocalGameSearchDir(UserDir.downloadGameDir.FullName));
        }

        /// <summary>
        /// The search dialog adds the picked games to LocalGameCollection itself; on confirm the
        /// list is shown again.
        /// </summary>
        public void StartSearch()
        {
            IWindowManager windowManager = IoC.Get<IWindowManager>();
            // ShowDialog gives true on confirm. False or null leaves the page on the folder panel.
            if (windowManager.ShowDialog(new SearchLocalGameViewModel(LocalGameCollection, LocalGameSearchDirCollection)) == true)
            {
                ToLocalGame();
            }
        }

        private void showSearchDir(bool show)
        {
            m_ShowSearchDir = show;
            NotifyOfPropertyChange(() => LocalGamePanel);
            NotifyOfPropertyChange(() => SearchDirPanel);
        }

        private void updateStatusText()
        {
            // For example, 3 games give "共 3 个本地游戏".
            StatusText = "共 " + LocalGameCollection.Count + " 个本地游戏";
        }

        public static List<T> load<T>(string file)
        {
            // A missing file gives an empty list. A file that exists but cannot be read or cast
            // throws, and that is not caught here.
            if (!File.Exists(file))
            {
                return new List<T>();
            }
            using (FileStream stream = File.OpenRead(file))
            {
                return (List<T>)new BinaryFormatter().Deserialize(stream);
            }
        }

        public static void save<T>(IEnumerable<T> items, string file)
        {
            using (FileStream stream = File.Create(file))
            {
                // Copies the items into a new List<T> so the file holds exactly the type that load
                // casts back to.
                new BinaryFormatter().Serialize(stream, new List<T>(items));
            }
        }
    }
}
