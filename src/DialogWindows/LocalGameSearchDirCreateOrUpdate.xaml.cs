/*
 * Modal dialog that creates or edits a LocalGameSearchDir. The constructor wraps the passed dir,
 * or a new one, and makes it the DataContext for XAML bindings. It also subscribes to its
 * PropertyChanged so Confirm is re-enabled or disabled as the path changes, and unsubscribes on
 * Closed. A folder picker, opened by the button or by clicking the path text, sets the path.
 * Confirm asks before accepting a folder that does not exist.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Forms;
using System.IO;
using seldanix.Models;
using System.ComponentModel;

namespace seldanix.DialogWindows
{
    /// <summary>
    /// LocalGameSearchDirCreateOrUpdate.xaml 的交互逻辑
    /// </summary>
    public partial class LocalGameSearchDirCreateOrUpdate : Window
    {
        LocalGameSearchDir m_LocalGameSearchDir;
        
        public LocalGameSearchDir SearchDir
        {
            get { return m_LocalGameSearchDir; }
        }

        public LocalGameSearchDirCreateOrUpdate(LocalGameSearchDir dir)
        {
            InitializeComponent();

            // Init
            if(dir == null)
            {
                m_LocalGameSearchDir = new LocalGameSearchDir();

                Title = "新的搜索路径";
                Confirm.Content = "加入";
            }
            else
            {
                m_LocalGameSearchDir = dir;

                Title = "搜索路径编辑";
                Confirm.Content = "更新";
            }

            DataContext = SearchDir;
            // Confirm's IsEnabled is recomputed on every property change of the dir, not only on
            // Path changes.
            m_LocalGameSearchDir.PropertyChanged += 
                            new PropertyChangedEventHandler(m_LocalGameSearchDir_PropertyChanged);
            // The dir outlives the dialog, so the handler goes when the dialog closes.
            Closed += (sender, e) => m_LocalGameSearchDir.PropertyChanged -= m_LocalGameSearchDir_PropertyChanged;
        }

        void m_LocalGameSearchDir_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Confirm.IsEnabled = CanConfirm_Click;
        }

        /// <summary>
        /// Clicking the path box opens the same folder picker as the browse button.
        /// </summary>
        private void LocalGameSearchDirPathText_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DirSelect_Click(sender, e);
        }

        private void DirSelect_Click(object sender, RoutedEventArgs e)
        {
            FolderBrowserDialog odFile = new FolderBrowserDialog();
            // Here DialogResult names the Windows Forms enum, not this window's bool? property.
            DialogResult result = odFile.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                SearchDir.Path = odFile.SelectedPath;
            }
        }

        public bool CanConfirm_Click
        {
            get
            {
                // Null or empty disables Confirm; a whitespace-only path such as "  " still counts
                // as set.
                return (SearchDir.Path != null && SearchDir.Path != String.Empty);
            }
        }

        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MessageBoxResult result = MessageBoxResult.Yes;
                // A missing folder needs a Yes from the user before the dialog closes with true.
                if(!Directory.Exists(m_LocalGameSearchDir.Path))
                {
                    result = Microsoft.Windows.Controls.MessageBox.Show(
                                           "该游戏路不存在，仍然继续？",
                                           "星帆平台",
                                           MessageBoxButton.YesNo,
                                           MessageBoxImage.Question);
                }

                if (result == MessageBoxResult.Yes)
                {
                    this.DialogResult = true;
                    this.Close();
                }
            }
            catch (Exception)
            {
                Microsoft.Windows.Controls.MessageBox.Show("非法路径，请重新选择...", "星帆平台",
                                       MessageBoxButton.OK,
                                       MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// DialogResult false tells the caller to ignore SearchDir.
        /// </summary>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
