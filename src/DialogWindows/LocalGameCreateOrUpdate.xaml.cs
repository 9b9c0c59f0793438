/*
 * Modal dialog that creates or edits a LocalGame. The constructor wraps the passed game, or a new
 * one when null, and binds the name and path text boxes to it in code. The file picker fills the
 * path and a default name. Confirm checks the path, asks before accepting a doubtful one, and sets
 * DialogResult true; the caller then reads LocalGame.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Microsoft.Win32;
using System.IO;
using seldanix.Models;

namespace seldanix.DialogWindows
{
    /// <summary>
    /// LocalGameCreateOrUpdate.xaml 的交互逻辑
    /// </summary>
    public partial class LocalGameCreateOrUpdate : Window
    {
        /// <summary>
        /// The object the text boxes write into; with an existing game, edits land on the caller's
        /// instance.
        /// </summary>
        LocalGame m_localGame;

        public LocalGame LocalGame
        {
            get { return m_localGame; }
        }

        public LocalGameCreateOrUpdate(LocalGame game)
        {
            InitializeComponent();

            // Init
            if(game == null)
            {
                m_localGame = new LocalGame();

                Title = "新的本地游戏";
                Confirm.Content = "加入";
            }
            else
            {
                m_localGame = game;

                Title = "本地游戏编辑";
                Confirm.Content = "更新";
            }

            // TextBox.Text binds two-way by default, updating the source when the box loses focus.
            Binding bindGameName = new Binding();
            bindGameName.Source = LocalGame;
            bindGameName.Path = new PropertyPath("Name");
            LocalGameNameText.SetBinding(TextBox.TextProperty, bindGameName);

            Binding bindGamePath = new Binding();
            bindGamePath.Source = LocalGame;
            bindGamePath.Path = new PropertyPath("Path");
            LocalGamePathText.SetBinding(TextBox.TextProperty, bindGamePath);
        }

        private void FileSelect_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog odFile = new OpenFileDialog();
            odFile.DefaultExt = ".exe";
            if (odFile.ShowDialog() == true)
            {
                LocalGame.Path = odFile.FileName;

                // The name is only filled when blank or whitespace: picking "C:\Games\foo.exe"
                // gives "foo".
                if(LocalGame.Name == null || LocalGame.Name == String.Empty || 
                   LocalGame.Name.Trim() == String.Empty)
                {
                    LocalGame.Name = Path.GetFileNameWithoutExtension(LocalGame.Path);
                }
            }
        }

        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Path.GetInvalidPathChars();
                // Path.GetExtension throws on characters that are invalid in a path, which leads
                // to the error message in the catch block.
                String extension = Path.GetExtension(m_localGame.Path);
                MessageBoxResult result = MessageBoxResult.Yes;
                // Missing files and non-.exe extensions need a Yes from the user; the comparison
                // ignores case, so "GAME.EXE" passes, while a null path fails File.Exists and also
                // prompts.
                if (!File.Exists(m_localGame.Path) || 
                    extension == null || !extension.Equals(".exe", StringComparison.OrdinalIgnoreCase))
                {
                    result = Microsoft.Windows.Controls.MessageBox.Show(
                                           "该游戏路径有可能导致游戏无法运行，仍然继续？",
                                           "星帆平台",
                                           MessageBoxButton.YesNo,
                                           MessageBoxImage.Question);
                }

                if(result == MessageBoxResult.Yes)
                {
                    this.DialogResult = true;
                    this.Close();
                }
            }
            catch (Exception)
            {
                Microsoft.Windows.Controls.MessageBox.Show("游戏路径包括了系统不存在的路径，请重新设置！", "星帆平台",
                                       MessageBoxButton.OK,
                                       MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// DialogResult false tells the caller to ignore LocalGame.
        /// </summary>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
