/*
 * Holds one serial number, its type description and its value, for WPF data binding. It is built
 * either from two strings or from a Jayrock JsonObject's "type_desc" and "serial_number" entries.
 * The two property setters raise PropertyChanged only when the new string differs from the stored
 * one. copySerial puts the stored value on the clipboard and shows a message box, logging any
 * failure and showing a warning instead.
 */
using System;
using System.ComponentModel;
using Jayrock.Json;
using Microsoft.Windows.Controls;
using System.Windows;
using System.Windows.Controls;
using seldanix.Configuration;
namespace seldanix
{
    public class Serial : INotifyPropertyChanged
    {

        private const string STEAM_TYPE_NAME = "steam平台序列号：";
        private const string SECUROM_TYPE_NAME = "SECUROM序列号：";

        private string m_typeName;
        private string m_value;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Neither constructor assigns this field, so it keeps its default until a caller sets it.
        /// </summary>
        public SerialType serialType;

        /*
         * 构造函数
         */
        public Serial(string _typeName,string _value)
        {
            this.m_typeName=_typeName;
            this.m_value = _value;
        }
        public Serial(JsonObject jObj)
        {
            this.m_typeName = jObj["type_desc"].ToString();
            this.m_value = jObj["serial_number"].ToString();
        }
        /*
         * 通知函数
         */

        private void NotifyPropertyChanged(string info)
        {
            // An event with no subscribers is null, so invoking it without this check would throw.
            if (PropertyChanged !=null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        public string typeName
        {
            set
            {
                // Strings compare by content here, so assigning an equal string raises no event
                // and causes no binding refresh.
                if (value != this.m_typeName)
                {
                    this.m_typeName = value;
                    NotifyPropertyChanged("typeName");
                }
            }
            get
            {
                return this.m_typeName;
            }

        }

        public string value
        {
            set
            {
                if (value != this.m_value)
                {
                    this.m_value = value;
                    NotifyPropertyChanged("value");
                }
            }
            get
            {
                return this.m_value;
            }
        }

        public void copySerial()
        {
            try
            {
                // SetText throws on a null value or when the clipboard cannot be opened; both
                // cases reach the catch below.
                System.Windows.Clipboard.SetText(m_value);
                Microsoft.Windows.Controls.MessageBox.Show("您已经把序列号复制到剪贴板", "示例游戏", MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                // The error is logged before the warning box, so it is recorded even if the user
                // never dismisses the dialog.
                ErrorLog.WriteErrorLog(ex);
                Microsoft.Windows.Controls.MessageBox.Show("复制失败！请手动复制！", "示例游戏", MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);            
            }

           
        }

    }
}
