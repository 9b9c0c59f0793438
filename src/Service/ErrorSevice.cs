/*
 * Reports errors to the user in warning message boxes. The Exception overload writes to the error
 * log first, and WirteExceptionToFile only logs.
 */
using System;
using System.Windows;
using Jayrock.Json;

namespace seldanix.Service 
{
   class ErrorSevice
    {

        public static void HandleException(Exception ex) 
        {
            Configuration.ErrorLog.WriteErrorLog(ex);
            MessageBox.Show("Error: Method: " + ex.TargetSite.ToString() + "  Message:" +
                    ex.Message.ToString() + "  Source:" + ex.Source.ToString(), "游戏中心", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        public static void HandleException(String eror)
        {

            MessageBox.Show(eror, "游戏中心", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        public static void WirteExceptionToFile(Exception ex) {
            Configuration.ErrorLog.WriteErrorLog(ex);
        }

        public static void HandleError(JsonObject jObject)
        {
            // Both keys are checked independently, so a reply carrying both shows two boxes: first
            // the err text as given, then a fixed generic message.
            if (jObject["err"] != null)
            {
                ErrorSevice.HandleException(jObject["err"].ToString());
            }

            if (jObject["error"] != null)
            {
                ErrorSevice.HandleException("服务器遇到不可知的错误！");
            }
        }
    }
}
