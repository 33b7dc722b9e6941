/*
 * Lists the machine's Ethernet adapters, shows the selected one's name, MAC, DHCP state and IPv4
 * address, and switches it between a static MelvonoIpAddress/MelvonoIpMask setting and DHCP by
 * running netsh with elevation. Setting SelectedAdapter drives the display: its setter calls
 * OnSelectedAdapterChanged, which rebuilds AdapterInfoText, sets both button flags and refreshes
 * the shared fields _ipv4Address and _dhcp. ConfigureAdapter and RestoreAdapterToDefault each ask
 * the user to confirm, run netsh and wait for it, then rescan and reselect the adapter by name.
 * They read _ipv4Address and _dhcp afterwards to choose the result message.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Text;
using System.Windows;
using System.Windows.Documents;

namespace PellaNo
{
    /// <summary>
    /// Binding source for the main window; PropertyChanged is raised only from setters, so fields
    /// written directly, such as _ipv4Address and _dhcp, are never announced.
    /// </summary>
    public class MainWindowViewModel : INotifyPropertyChanged
    {
        private const string MelvonoIpAddress = "192.168.1.50";
        private const string MelvonoIpMask = "255.255.255.0";
        public event PropertyChangedEventHandler? PropertyChanged;

        private ObservableCollection<NetworkInterface> _adapters;
        /// <summary>
        /// The setter replaces the whole collection and notifies, so a rescan hands the view a new
        /// list; items added later are reported by the collection's own CollectionChanged.
        /// </summary>
        public ObservableCollection<NetworkInterface> EthernetAdapters
        {
            get { return _adapters; }
            set
            {
                _adapters = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("EthernetAdapters"));
            }
        }
        private NetworkInterface? _selectedAdapter;
        public NetworkInterface? SelectedAdapter
        {
            get { return _selectedAdapter; }
            set
            {
                _selectedAdapter = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SelectedAdapter"));
                // Runs on every assignment, including reassigning null or the same adapter, so
                // assigning is also how the info text and buttons get refreshed.
                OnSelectedAdapterChanged();
            }
        }
        private string? _adapterInfoText;
        /// <summary>
        /// Text of the first manual or DHCP IPv4 address of the selected adapter, or " - " when
        /// there is none. Only OnSelectedAdapterChanged writes it, and only when an adapter is
        /// selected.
        /// </summary>
        string? _ipv4Address = "";
        public string? AdapterInfoText
        {
            get { return _adapterInfoText; }
            set
            {
                _adapterInfoText = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("AdapterInfoText"));
            }
        }

        /// <summary>
        /// True when the shown address came from DHCP, or, when there is no such address, when the
        /// adapter reports DHCP as enabled.
        /// </summary>
        private bool _dhcp;
        private bool _enableConfigButton;
        public bool EnableConfigButton
        {
            get { return _enableConfigButton; }
            set
            {
                _enableConfigButton = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("EnableConfigButton"));
            }
        }

        private bool _enableDefaultButton;
        public bool EnableDefaultButton
        {
            get { return _enableDefaultButton; }
            set
            {
                _enableDefaultButton = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("EnableDefaultButton"));
            }
        }

        public MainWindowViewModel()
        {
            _adapters = [];     // Make sure adapters collection always contains a collection (even after list refresh) to prevent app crashes when trying to access the collection
            ScanNetworkAdapters();
        }

        /// <summary>
        /// Builds a fresh list holding only adapters whose type is Ethernet, so wireless, loopback
        /// and other types never appear. It does not touch SelectedAdapter.
        /// </summary>
        public void ScanNetworkAdapters()
        {
            EthernetAdapters = [];
            NetworkInterface[] nis = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface ni in nis)
            {
                if (ni.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                {
                    EthernetAdapters.Add(ni);
                }
            }
        }

        private void OnSelectedAdapterChanged()
        {
            if (SelectedAdapter != null)
            {
                IPInterfaceProperties properties = SelectedAdapter.GetIPProperties();   // Get adapter properties
                IPv4InterfaceProperties ipv4Properties = properties.GetIPv4Properties();
                List<UnicastIPAddressInformation> addresses = [];
                foreach (UnicastIPAddressInformation ip in SelectedAdapter.GetIPProperties().UnicastAddresses)
                {
                    // Only IPv4 addresses that were set by hand or handed out by DHCP are kept, so
                    // an adapter on a lease shows its leased address.
                    if (ip.Address.AddressFamily == AddressFamily.InterNetwork && (ip.PrefixOrigin == PrefixOrigin.Manual || ip.PrefixOrigin == PrefixOrigin.Dhcp))
                    {
                        addresses.Add(ip);
                    }
                }
                // Get IPv4 address and dhcp info
                if (addresses.Count >= 1)
                {
                    // With several such addresses, only the first is shown and compared to
                    // MelvonoIpAddress.
                    _ipv4Address = addresses[0].Address.ToString();
                    _dhcp = addresses[0].PrefixOrigin == PrefixOrigin.Dhcp;
                }
                else  //(there is no manual or DHCP IPv4 address)
                {
                    // Without a manual or DHCP address, the DHCP state falls back to
                    // IsDhcpEnabled. An adapter set to DHCP with no lease therefore shows DHCP
                    // Enabled with address " - ".
                    _ipv4Address = " - ";
                    _dhcp = ipv4Properties.IsDhcpEnabled;
                }
                // Get MAC address
                byte[] macBytes = SelectedAdapter.GetPhysicalAddress().GetAddressBytes();
                string mac = "";
                // Each byte becomes two uppercase hex digits, with a dash between bytes; for
                // example, bytes 0x00, 0x1A, 0x2B give "00-1A-2B". An adapter with no physical
                // address gives an empty string.
                for (int i = 0; i < macBytes.Length; i++)
                {
                    mac += macBytes[i].ToString("X2");
                    if (i < macBytes.Length - 1) mac += "-";
                }
                StringBuilder sb = new($"Name: {SelectedAdapter.Name}\n" +
                                       $"Type: {SelectedAdapter.NetworkInterfaceType}\n" +
                                       $"Desc: {SelectedAdapter.Description}\n" +
                                       $"ID: {SelectedAdapter.Id}\n" +
                                       $"MAC: {mac}\n" +
                                       $"DHCP: {(_dhcp ? ("Enabled") : ("Disabled"))}\n" +
                                       $"IPv4 Address: {_ipv4Address}\n");
                // Counts as configured only when the address is static and equals
                // MelvonoIpAddress; a DHCP lease with the same address does not count. The default
                // button stays enabled in both branches.
                if (!_dhcp && _ipv4Address == MelvonoIpAddress)
                {
                    sb.Append("\n\nOK: Configured for Melvono ECU\n");
                    EnableConfigButton = false;
                    EnableDefaultButton = true;
                }
                else
                {
                    sb.Append("\n\nNot configured for Melvono ECU\n");
                    EnableConfigButton = true;
                    EnableDefaultButton = true;
                }
                AdapterInfoText = sb.ToString();
            }
            else  //(no adapter is selected)
            {
                // With no selection, both actions are disabled.
                AdapterInfoText = "Select adapter to configure...";
                EnableConfigButton = false;
                EnableDefaultButton = false;
            }
        }

        public void ConfigureAdapter()
        {
            // Nothing is changed until the user confirms the dialog.
            if (SelectedAdapter == null) return;
            string message = "Configure selected adapter?\n" +
                             "IP Assignment: Manual\n" +
                             $"IPv4 Address: {MelvonoIpAddress}\n" +
                             $"Subnet Mask: {MelvonoIpMask}";
            if (MessageBox.Show(message, "Configure Adapter", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // Cleared here; it is rebuilt by the reselection below, or by the refresh after a
                // failed start.
                AdapterInfoText = "";
                string adapterName = SelectedAdapter.Name;
                // Double quotes are removed because the name is wrapped in quotes in the netsh
                // argument string, where a quote inside the name would end it early.
                string safeAdapterName = adapterName.Replace("\"", "");
                using Process process = new();
                ProcessStartInfo startInfo = new("netsh", $"interface ipv4 set address name=\"{safeAdapterName}\" static {MelvonoIpAddress} mask={MelvonoIpMask}");
                // The runas verb needs UseShellExecute; it asks Windows to start netsh elevated,
                // which changing an adapter address requires.
                startInfo.UseShellExecute = true;
                startInfo.Verb = "runas";
                process.StartInfo = startInfo;
                try
                {
                    // Start throws Win32Exception when netsh cannot be started, including when the
                    // user declines the elevation prompt.
                    process.Start();
                }
                catch (Win32Exception)
                {
                    // netsh did not run, so the adapter is unchanged: show its info again.
                    OnSelectedAdapterChanged();
                    return;
                }
                // Blocks until netsh exits. Success is judged from the adapter's state after the
                // rescan, not from netsh itself.
                process.WaitForExit();
                // Activates the main window again once netsh has finished.
                Application.Current.MainWindow.Activate();
                ScanNetworkAdapters();

                // The rescan builds new NetworkInterface objects, so the adapter is found again by
                // Name. Going through the setter reruns OnSelectedAdapterChanged, which refreshes
                // _dhcp and _ipv4Address for the success check below. If no name matches, the
                // selection stays null.
                SelectedAdapter = null;
                foreach (NetworkInterface ni in EthernetAdapters)
                {
                    if (ni.Name == adapterName)
                    {
                        SelectedAdapter = ni;
                    }
                }

                // Same test as the configured check in OnSelectedAdapterChanged, applied to the
                // values refreshed by the reselection.
                if (!_dhcp && _ipv4Address == MelvonoIpAddress)
                {
                    MessageBox.Show("Adapter config updated sucessfully.", "Configure Adapter", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    MessageBox.Show("Failed to update adapter config.", "Configure Adapter", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Works like ConfigureAdapter, but netsh sets the address source to DHCP, and success is
        /// judged by _dhcp alone.
        /// </summary>
        public void RestoreAdapterToDefault()
        {
            if (SelectedAdapter == null) return;
            string message = "Restore selected adapter to default?\n" +
                             "IP Assignment: DHCP";
            if (MessageBox.Show(message, "Configure Adapter", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                AdapterInfoText = "";
                string adapterName = SelectedAdapter.Name;
                string safeAdapterName = adapterName.Replace("\"", "");
                using Process process = new();
                // Uses netsh's "interface ip" context with source=dhcp; the same quote removal
                // applies to the name.
                ProcessStartInfo startInfo = new("netsh", $"interface ip set address name=\"{safeAdapterName}\" source=dhcp");
                startInfo.UseShellExecute = true;
                startInfo.Verb = "runas";
                process.StartInfo = startInfo;
                try
                {
                    process.Start();
                }
                catch (Win32Exception)
                {
                    // netsh did not run, so the adapter is unchanged: show its info again.
                    OnSelectedAdapterChanged();
                    return;
                }
                process.WaitForExit();
                Application.Current.MainWindow.Activate();
                ScanNetworkAdapters();

                // Reselecting by name reruns OnSelectedAdapterChanged so that _dhcp reflects the
                // rescanned adapter.
                SelectedAdapter = null;
                foreach (NetworkInterface ni in EthernetAdapters)
                {
                    if (ni.Name == adapterName)
                    {
                        SelectedAdapter = ni;
                    }
                }

                // After the rescan, _dhcp comes from a DHCP-origin address or, when there is none,
                // from IsDhcpEnabled.
                if (_dhcp == true)
                {
                    MessageBox.Show("Adapter config restored sucessfully.", "Configure Adapter", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    MessageBox.Show("Failed to update adapter config.\n" +
                                    "DHCP cannot be enabled when the network is unpluged.", "Configure Adapter", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
    }
}
