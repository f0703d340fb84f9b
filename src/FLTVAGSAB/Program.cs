using System;
using System.Collections.Generic;
using System.Data.OracleClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using INTEX.DataBase;
using ReflectionStudio.Core.Events;
using FLTVAGSAB.Properties;

namespace FLTVAGSAB
{
    /// <summary>
    /// Starts the screen as its host does: the connection, the report service, the log-in
    /// values of the command line (user, password), and the latest status message under it.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            // OracleClient takes no Provider keyword.
            string connection = string.Join(";", Settings.Default.ConnectionString.Split(';').Where(part => !part.StartsWith("Provider=")));
            Dictionary<string, object> dicParamater = new Dictionary<string, object>();
            dicParamater["OracleDB"] = new OracleConnection(connection);
            dicParamater["proxy"] = new IntexReptServBLClient();
            dicParamater["User"] = args.Length > 0 ? args[0] : "";
            dicParamater["Pwd"] = args.Length > 1 ? args[1] : "";
            TextBlock status = new TextBlock();
            EventDispatcher.Instance.OnStatusChange += (message, type) => status.Dispatcher.BeginInvoke((Action)(() => status.Text = message));
            WPFExcelReport.FLTVAGSAB screen = new WPFExcelReport.FLTVAGSAB();
            screen.SetUp(dicParamater);
            DockPanel panel = new DockPanel();
            DockPanel.SetDock(status, Dock.Bottom);
            panel.Children.Add(status);
            panel.Children.Add(screen);
            new Application().Run(new Window { Title = screen.Title, Content = panel });
        }
    }
}
