/*
 * A test window that connects to an ACP endpoint built from the address, version and port boxes
 * and prints the variable tree the endpoint reports. Button_Click copies the boxes into the shared
 * options object, checks the port, creates a new AcpClientHelper and starts GetVarQuery at the
 * root. GetVarQuery asks the helper for a node's children. It appends each child's name to the
 * NodeTest box, prefixed with the call counter tierIndex, and then recurses into each child in
 * turn.
 */
using PlcAccess = acp_idl.PlcAccess;
using Scada.Comm.Drivers.DrvAcp.Common;
using Scada.Comm.Drivers.DrvAcp.View.Models;
using System.Collections.Generic;
using System.Formats.Tar;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Scada.Comm.Drivers.DrvAcp.View.Views
{
    /// <summary>
    /// AcpClientTestView.xaml 的交互逻辑
    /// </summary>
    public partial class AcpClientTestView : Window
    {
        /// <summary>
        /// Replaced on every click; GetVarQuery relies on it, so it can only run after Button_Click
        /// has assigned it.
        /// </summary>
        AcpClientHelper acpClientHelper;
        private ACPConnectionOptions ACPConnectionOptions;
        /// <summary>
        /// Incremented on each GetVarQuery call and never decremented. Example: root has children A
        /// and B, and A has child A1. Root's call prints "1 A" and "1 B", A's call prints "2 A1",
        /// A1's call is 3, and B's call is 4.
        /// </summary>
        private int tierIndex;


        public AcpClientTestView()
        {
            InitializeComponent();
            this.ACPConnectionOptions = new ACPConnectionOptions();
            // Initial values shown in the text boxes until the user edits them.
            ACPConnectionOptions.IPAddress = "192.168.111.63";
            ACPConnectionOptions.Version = "1.1";
            ACPConnectionOptions.Port = 600;
            this.ipaddress.Text = ACPConnectionOptions.IPAddress;
            this.version.Text = ACPConnectionOptions.Version;
            this.port.Text = ACPConnectionOptions.Port.ToString();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            tierIndex = 0;
            ACPConnectionOptions.IPAddress = this.ipaddress.Text;
            ACPConnectionOptions.Version = this.version.Text;
            // ushort.TryParse rejects non-numeric text and values outside 0–65535. On failure the
            // address and version have already been updated, but the previous helper is kept.
            if (!ushort.TryParse(this.port.Text, out var port))
            {
                MessageBox.Show("Port must be a number from 0 to 65535.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            ACPConnectionOptions.Port = port;
            acpClientHelper = new AcpClientHelper(this.ACPConnectionOptions);
            GetVarQuery(string.Empty);
        }

        private void GetVarQuery(string nodename)
        {
            tierIndex++;
            List<PlcAccess.VarQueryNode> varQueryNodes = new List<PlcAccess.VarQueryNode>();
            // An empty name stands for the top of the tree, which is requested as "root".
            if (string.IsNullOrEmpty(nodename))
            {
                varQueryNodes = acpClientHelper.GetVar("root");
            }
            else
            {
                varQueryNodes = acpClientHelper.GetVar(nodename);
            }
            // All of a node's children are printed before any of them is expanded. NodeTest is
            // appended to and is not cleared between clicks.
            foreach(var varQueryNode in varQueryNodes)
            {
                this.NodeTest.Text+= tierIndex.ToString()+" "+varQueryNode.NodeName+"\n";
            }
            foreach(var varQueryNode in varQueryNodes)
            {
                GetVarQuery(varQueryNode.NodeName);
            }
        }
    }
}
