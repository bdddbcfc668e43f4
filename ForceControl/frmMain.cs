/*
 * Main window: a Modules tab listing the game modules with the selected module's description and
 * options, one tab per added platform, the tool windows under Window, and the hot keys. On load it
 * starts ModuleManager, the remote server and the saved platforms. A two-second timer switches to
 * a running game's module, and ModuleManager.ModuleChanged drives what is shown. Adding or
 * removing a platform rewrites the Platforms setting and saves it at once. Closing disposes the
 * tool windows and then stops the remote server, the platforms and the modules in that order.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using PlatformCommon;
using PlatformCommon.Interface;
using PlatformCommon.Remote;

namespace ForceControl
{
    /// <summary>
    /// Main window: the game modules, the picked module's options, the tool windows and the hot keys.
    /// </summary>
    public class frmMain : Form
    {
        private MenuStrip menuMain;
        private TabControl tabMain;
        private ToolStripMenuItem menuWindow;
        private SplitContainer splitMain;
        private ListBox listModules;
        private TextBox textDescription;
        private Panel panelOptions;
        private StatusStrip statusMain;
        private ToolStripStatusLabel labelStatus;
        private Timer timerGameDetect;
        private frmPageWindow mTelemetryWindow;
        private frmPageWindow mInputWindow;
        private Form mRemoteWindow;
        private bool mIgnoreSelection;

        public frmMain()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            menuMain = new MenuStrip();
            var menuFile = new ToolStripMenuItem("&File");
            menuFile.DropDownItems.Add("E&xit", null, (s, e) => Close());
            menuWindow = new ToolStripMenuItem("&Window");
            menuWindow.DropDownItems.Add("&Telemetry", Resource1.BrowseDefinition_5577, (s, e) => ShowPageWindow(PageWindowType.Telemetry));
            menuWindow.DropDownItems.Add("&Input Manager", Resource1.SingleOutput_8170_16x, (s, e) => ShowPageWindow(PageWindowType.Input));
            menuWindow.DropDownItems.Add("&Remote Hosts", null, (s, e) => ShowRemoteWindow());
            var menuPlatform = new ToolStripMenuItem("&Platform");
            menuPlatform.DropDownItems.Add("&Add Platform...", null, (s, e) => AddPlatform());
            menuPlatform.DropDownItems.Add("&Remove Platform", null, (s, e) => RemovePlatform());
            menuMain.Items.AddRange(new ToolStripItem[] { menuFile, menuPlatform, menuWindow });

            listModules = new ListBox { Dock = DockStyle.Fill, DisplayMember = "Name", IntegralHeight = false };
            listModules.SelectedIndexChanged += listModules_SelectedIndexChanged;

            textDescription = new TextBox { Dock = DockStyle.Top, Height = 150, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };
            panelOptions = new Panel { Dock = DockStyle.Fill, AutoScroll = true };

            splitMain = new SplitContainer { Dock = DockStyle.Fill };
            splitMain.Panel1.Controls.Add(listModules);
            splitMain.Panel2.Controls.Add(panelOptions);
            splitMain.Panel2.Controls.Add(textDescription);

            statusMain = new StatusStrip();
            labelStatus = new ToolStripStatusLabel();
            statusMain.Items.Add(labelStatus);

            timerGameDetect = new Timer { Interval = 2000 };
            timerGameDetect.Tick += timerGameDetect_Tick;

            ClientSize = new Size(1024, 700);
            tabMain = new TabControl { Dock = DockStyle.Fill };
            var tabModules = new TabPage("Modules");
            tabModules.Controls.Add(splitMain);
            tabMain.TabPages.Add(tabModules);

            Controls.Add(tabMain);
            Controls.Add(statusMain);
            Controls.Add(menuMain);
            MainMenuStrip = menuMain;
            KeyPreview = true;
            Text = "ForceControl";
            Name = "frmMain";
            Load += frmMain_Load;
            KeyDown += frmMain_KeyDown;
            FormClosing += frmMain_FormClosing;
        }

        private void frmMain_Load(object sender, EventArgs e)
        {
            splitMain.SplitterDistance = 260;
            ModuleManager.ModuleChanged += ModuleManager_ModuleChanged;
            // Modules must be started before the list is filled from ModuleManager.Modules and
            // before ModuleManager.Telemetry is shown.
            ModuleManager.Start(Handle, typeof(frmMain).Assembly);
            listModules.Items.AddRange(ModuleManager.Modules.ToArray());
            ShowModule(ModuleManager.Telemetry);
            timerGameDetect.Start();

            // Hot keys that ForceControl.RunAction doesn't handle itself (all but the volume keys)
            // reach every platform's ActionManager through this handler.
            ForceControl.ActionRequested += PlatformManager.RunAction;
            RemoteServerManager.Error += RemoteServerManager_Error;
            // The port comes from the RemotePort setting, which is 30001 unless changed.
            RemoteServerManager.Start(ForceControl.Settings.GetInt(ForceControlSettings.RemotePort), PlatformManager.Platforms);
            // A missing Platforms setting gives an empty array; saved items that
            // PlatformManager.Add rejects return null, and ShowPlatform skips them.
            foreach (PlatformItem item in (PlatformItem[])ForceControl.Settings.GetValue(ForceControlSettings.Platforms) ?? new PlatformItem[0])
                ShowPlatform(PlatformManager.Add(item, Handle));
        }

        private void AddPlatform()
        {
            using (var dialog = new frmAddPlatform())
            {
                if (dialog.ShowDialog(this) == DialogResult.OK && dialog.Item != null)
                {
                    IPlatform platform = PlatformManager.Add(dialog.Item, Handle);
                    // Add also returns null for an unknown key or an empty name; ShowPlatform then
                    // does nothing, yet the setting is still rewritten from PlatformManager.Items.
                    if (platform == null)
                        MessageBox.Show(this, "A platform named " + dialog.Item.Name + " exists already.", Text);
                    ShowPlatform(platform);
                    ForceControl.Settings.SetValue(ForceControlSettings.Platforms, PlatformManager.Items, false);
                    ForceControl.SaveSettings();
                }
            }
        }

        private void RemovePlatform()
        {
            // Only platform tabs carry an IPlatform in Tag, so nothing is removed while the
            // Modules tab is selected.
            if (tabMain.SelectedTab?.Tag is IPlatform platform)
            {
                TabPage tab = tabMain.SelectedTab;
                //Mono fails to remove the selected tab while one of its controls has the focus
                tabMain.SelectedIndex = 0;
                // Asks the platform to close and waits up to ten seconds, then drops it along with
                // its Profile hot keys; its polling thread ends once the platform is no longer in
                // Platforms.
                PlatformManager.Remove(platform);
                tabMain.TabPages.Remove(tab);
                ForceControl.Settings.SetValue(ForceControlSettings.Platforms, PlatformManager.Items, false);
                ForceControl.SaveSettings();
            }
        }

        /// <summary>
        /// A tab for the platform: its tree panel beside its control panel.
        /// </summary>
        private void ShowPlatform(IPlatform platform)
        {
            if (platform == null)
                return;
            var split = new SplitContainer { Dock = DockStyle.Fill };
            if (platform.TreePanel != null)
                split.Panel1.Controls.Add(new Panel { Dock = DockStyle.Fill, Controls = { CreatePanel(platform.TreePanel, platform) } });
            if (platform.ControlPanel != null)
                split.Panel2.Controls.Add(CreatePanel(platform.ControlPanel, platform));
            var tab = new TabPage(platform.Name) { Tag = platform };
            tab.Controls.Add(split);
            tabMain.TabPages.Add(tab);
            tabMain.SelectedTab = tab;
            split.SplitterDistance = 260;
        }

        private static Control CreatePanel(Type panelType, IPlatform platform)
        {
            // The panel type needs a public constructor that takes the platform, or CreateInstance
            // throws.
            var panel = (Control)Activator.CreateInstance(panelType, platform);
            panel.Dock = DockStyle.Fill;
            return panel;
        }

        private void listModules_SelectedIndexChanged(object sender, EventArgs e)
        {
            // mIgnoreSelection is set while ShowModule moves the selection, so that move doesn't
            // call ModuleManager.Select again.
            if (!mIgnoreSelection && listModules.SelectedItem is IModule module)
                ModuleManager.Select(module.Key);
        }

        private void ModuleManager_ModuleChanged(string moduleKey)
        {
            // The changed key is ignored: the module shown is whatever ModuleManager.Telemetry now
            // is, marshalled to the UI thread when the event comes from another thread.
            if (InvokeRequired)
                BeginInvoke((MethodInvoker)(() => ShowModule(ModuleManager.Telemetry)));
            else
                ShowModule(ModuleManager.Telemetry);
        }

        /// <summary>
        /// Shows the picked module: its place in the list, its description and its options control.
        /// </summary>
        private void ShowModule(IModule module)
        {
            if (module == null)
                return;
            mIgnoreSelection = true;
            listModules.SelectedItem = module;
            mIgnoreSelection = false;
            textDescription.Text = module.Description;
            panelOptions.Controls.Clear();
            if (module.GetObject("OPTIONS") is Control options)
            {
                options.Location = new Point(0, 0);
                panelOptions.Controls.Add(options);
            }
            labelStatus.Text = "Module: " + module.Name;
        }

        private void timerGameDetect_Tick(object sender, EventArgs e)
        {
            IModule running = ModuleManager.FindRunningGame();
            // Runs every two seconds; when no game is found, or the found one is already current,
            // the selection stays as it is.
            if (running != null && running != ModuleManager.Telemetry)
                ModuleManager.Select(running.Key);
        }

        /// <summary>
        /// Opens (or brings back) a tool window.
        /// </summary>
        public frmPageWindow ShowPageWindow(PageWindowType type)
        {
            // One window per type is kept; a disposed window is replaced by a new one, and
            // otherwise the existing window is shown and activated.
            frmPageWindow window = type == PageWindowType.Telemetry ? mTelemetryWindow : mInputWindow;
            if (window == null || window.IsDisposed)
            {
                window = new frmPageWindow(this, type);
                if (type == PageWindowType.Telemetry)
                    mTelemetryWindow = window;
                else
                    mInputWindow = window;
            }
            window.Show(this);
            window.Activate();
            return window;
        }

        private void ShowRemoteWindow()
        {
            if (mRemoteWindow == null || mRemoteWindow.IsDisposed)
                mRemoteWindow = new ForceControlRemote.frmRemoteHosts();
            mRemoteWindow.Show(this);
            mRemoteWindow.Activate();
        }

        private void RemoteServerManager_Error(object item)
        {
            BeginInvoke((MethodInvoker)(() => labelStatus.Text = "Remote: " + item));
        }

        private void frmMain_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyPreview makes keys pressed anywhere in the window reach this handler before the
            // focused control.
            HotKeyItem item = HotKeyManager.Match(e.KeyData);
            if (item != null)
            {
                labelStatus.Text = "Hot key: " + item.Name;
                try
                {
                    ForceControl.RunAction(item.ActionKey);
                }
                catch (Exception ex)
                {
                    // A failing action only shows its message in the status bar, and the key is
                    // still marked handled.
                    labelStatus.Text = "Hot key: " + item.Name + " failed: " + ex.Message;
                }
                e.Handled = true;
            }
        }

        private void frmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            //the tool windows cancel their own close when their owner closes: the program still closes
            e.Cancel = false;
            //the tool windows go with it (a telemetry page left open keeps the program from ending under Mono)
            mTelemetryWindow?.Dispose();
            mInputWindow?.Dispose();
            mRemoteWindow?.Dispose();
            timerGameDetect.Stop();
            ModuleManager.ModuleChanged -= ModuleManager_ModuleChanged;
            ForceControl.ActionRequested -= PlatformManager.RunAction;
            RemoteServerManager.Error -= RemoteServerManager_Error;
            // The remote server stops before the platforms close; PlatformManager.Stop waits up to
            // ten seconds for them to close and up to a second for each polling thread.
            RemoteServerManager.Stop();
            PlatformManager.Stop();
            ModuleManager.Stop();
        }
    }
}
