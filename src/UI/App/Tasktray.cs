/*
 * Tray icon and its context menu, built by InitializeComponent and wired to an AppViewModel by
 * Init. ViewModel has to be assigned before Init, because Init attaches click handlers that call
 * it and subscribes at once to its observables for icon, tooltip, visibility and the upload-status
 * item. Those subscriptions are held in _disposables and end in Dispose. As an
 * INotificationService, it shows balloons with a custom icon by sending the icon's own shell
 * identifiers to Shell_NotifyIcon, and it falls back to the stock balloon when those identifiers
 * cannot be read.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reflection;
using System.Windows.Forms;
using Velretra.MireZo.Model.Service;
using Velretra.MireZo.Properties;
using Velretra.MireZo.UI.App.Interop;
using Velretra.ShortcutKey.Model;
using Velretra.ShortcutKey.Model.Settings;
using Reactive.Bindings.Extensions;

namespace Velretra.MireZo.UI.App
{
    public class Tasktray : Component, INotificationService
    {
        private IContainer components;
        private ContextMenuStrip contextMenuStrip;
        private NotifyIcon notifyIcon;
        private ToolStripMenuItem menuItemCaptureImage;
        private ToolStripMenuItem menuItemCaptureGif;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem menuItemMyImages;
        private ToolStripMenuItem menuItemSettings;
        private ToolStripMenuItem menuItemHelp;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripMenuItem menuItemExit;
        private ToolStripMenuItem menuItemDisplayUploadStatus;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem menuItemCaptureInstantReplay;

        public AppViewModel ViewModel { get; set; }

        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        public Tasktray()
        {
            InitializeComponent();
        }

        public Tasktray(IContainer container)
        {
            container.Add(this);
            InitializeComponent();
        }

        /// <summary>
        /// Subscriptions are disposed before the components, so no observable pushes values into
        /// the icon or menu after they are gone.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _disposables.Dispose();
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        public void Init()
        {
            // Only a left click goes to the view model; a right click is left to NotifyIcon, which
            // shows the contextMenuStrip assigned in InitializeComponent.
            notifyIcon.MouseClick += (sender, args) =>
                {
                    if (args.Button == MouseButtons.Left)
                    {
                        ViewModel.OnTasktrayIconClick();
                    }
                };

            SetupContextMenu();
            SetupSubscription();
        }

        /// <summary>
        /// Hides the upload-status item and its separator before any subscription runs, fills each
        /// item's text from Resources, and routes each click to the matching view-model handler.
        /// </summary>
        private void SetupContextMenu()
        {
            // Localization form code-behind
            SetDisplayUploadStatusVisibleItem(false);
            menuItemDisplayUploadStatus.Text = Resources.TasktrayDisplayUploadStatus;
            menuItemCaptureImage.Text = Resources.TasktrayCaptureImage;
            menuItemCaptureGif.Text = Resources.TasktrayCaptureGIF;
            menuItemCaptureInstantReplay.Text = Resources.TasktrayCaptureInstantReplay;
            menuItemMyImages.Text = Resources.TasktrayMyImages;
            menuItemSettings.Text = Resources.TasktraySettings;
            menuItemHelp.Text = Resources.TasktrayHelp;
            menuItemExit.Text = Resources.TasktrayExit;

            contextMenuStrip.Opened += ContextMenuStrip_Opened;
            menuItemDisplayUploadStatus.Click += (sender, args) => ViewModel.UploaderViewModel.OnTasktrayDisplayUploadStatusClick();
            menuItemCaptureImage.Click += (sender, args) => ViewModel.OnTasktrayCaptureImageClick();
            menuItemCaptureGif.Click += (sender, args) => ViewModel.OnTasktrayCaptureGifClick();
            menuItemCaptureInstantReplay.Click += (sender, args) => ViewModel.OnTasktrayCaptureInstantReplayClick();
            menuItemMyImages.Click += (sender, args) => ViewModel.OnTasktrayMyImagesClick();
            menuItemSettings.Click += (sender, args) => ViewModel.OnTasktraySettingsClick();
            menuItemHelp.Click += (sender, args) => ViewModel.OnTasktrayHelpClick();
            menuItemExit.Click += (sender, args) => ViewModel.OnTasktrayExitClick();
        }

        /// <summary>
        /// Reading the store on every open means a shortcut changed in settings appears the next
        /// time the menu opens, with no change event needed.
        /// </summary>
        private void ContextMenuStrip_Opened(object sender, EventArgs e)
        {
            var shortcutKeyStore = new ShortcutKeyStore();
            menuItemCaptureImage.ShortcutKeyDisplayString = GetShortcutKeyDisplayString(shortcutKeyStore.LoadCaptureImageShortcutKey() ?? DefaultShortcutKeys.CaptureImage);
            menuItemCaptureGif.ShortcutKeyDisplayString = GetShortcutKeyDisplayString(shortcutKeyStore.LoadCaptureGifShortcutKey() ?? DefaultShortcutKeys.CaptureGif);
            menuItemCaptureInstantReplay.ShortcutKeyDisplayString = GetShortcutKeyDisplayString(shortcutKeyStore.LoadFinishAutoRecordingShortcutKey() ?? DefaultShortcutKeys.DoneAutoRecording);
        }

        private string GetShortcutKeyDisplayString(ShortcutKey.Model.ShortcutKey shortcutKey)
        {
            // A disabled shortcut yields an empty string, so no shortcut text is shown next to the
            // item.
            return shortcutKey.IsDisabled ? string.Empty : shortcutKey.ToString();
        }

        private void SetupSubscription()
        {
            ViewModel.IconForNotifyIcon
                .Subscribe(SetNotifyIcon)
                .AddTo(_disposables);
            ViewModel.NotifyIconTitle
                .Subscribe(SetTooltip)
                .AddTo(_disposables);
            ViewModel.IsNotifyIconVisible
                .Subscribe(SetNotifyIconVisible)
                .AddTo(_disposables);
            ViewModel.UploaderViewModel.IsDisplayUploadStatusContextMenuItemVisible
                .Subscribe(SetDisplayUploadStatusVisibleItem)
                .AddTo(_disposables);
        }

        private void SetNotifyIcon(Icon icon)
        {
            notifyIcon.Icon = icon;
        }

        private void SetNotifyIconVisible(bool isVisible)
        {
            notifyIcon.Visible = isVisible;
        }

        private void SetTooltip(string tooltip)
        {
            notifyIcon.Text = tooltip;
        }

        /// <summary>
        /// The separator is toggled together with the item, so no lone separator is left at the top
        /// of the menu when the item is hidden.
        /// </summary>
        private void SetDisplayUploadStatusVisibleItem(bool isVisible)
        {
            menuItemDisplayUploadStatus.Visible = isVisible;
            toolStripSeparator1.Visible         = isVisible;
        }

        /// <summary>
        /// NotifyIcon keeps its message window and icon id in private fields. The shell identifies
        /// a tray icon by that pair, so both are read by reflection to address this icon directly.
        /// </summary>
        public void Notify(string title, string content, Icon icon)
        {
            var windowField = typeof(NotifyIcon).GetField("window",
                BindingFlags.NonPublic | BindingFlags.Instance);
            var idField = typeof(NotifyIcon).GetField("id",
                BindingFlags.NonPublic | BindingFlags.Instance);

            var window = windowField?.GetValue(notifyIcon) as NativeWindow;
            var id = idField?.GetValue(notifyIcon) as int?;
            // If either field cannot be read, the stock balloon is shown instead, with the Info
            // icon rather than the icon passed in.
            if (window == null || id == null)
            {
                notifyIcon.ShowBalloonTip(0, title, content, ToolTipIcon.Info);
                return;
            }

            // Drawing into a bitmap of the system icon size scales the given icon to that size
            // before it is turned into an HICON.
            var dpiSafeIconSize = SystemInformation.IconSize;

            using (var bitmap = new Bitmap(dpiSafeIconSize.Width, dpiSafeIconSize.Height))
            {
                using (var g = Graphics.FromImage(bitmap))
                {
                    g.DrawIcon(icon, new Rectangle(0, 0, dpiSafeIconSize.Width, dpiSafeIconSize.Height));
                }

                var hIcon = bitmap.GetHicon();

                // Shell_NotifyIcon needs a live window handle, so one is created if the NotifyIcon
                // has not made it yet.
                if (window.Handle == IntPtr.Zero)
                {
                    window.CreateHandle(new CreateParams());
                }

                var iconData = NotifyIconData.CreateDefault(window.Handle);
                iconData.BalloonFlags = BalloonFlags.User | BalloonFlags.LargeIcon;
                iconData.BalloonTitle = title;
                iconData.BalloonText = content;
                iconData.TaskbarIconId = (uint)id;
                iconData.CustomBalloonIconHandle = hIcon;
                // The shell reads only the members flagged here. Info covers the balloon title,
                // text, flags and balloon icon; Icon is left out so the tray icon is kept.
                iconData.ValidMembers = IconDataMembers.Info;

                NativeMethods.Shell_NotifyIcon(NotifyCommand.Modify, ref iconData);
                // The shell keeps its own copy of the icon, so the handle made by GetHicon is freed.
                NativeMethods.DestroyIcon(hIcon);
            }
        }

        /// <summary>
        /// Designer layout. The order given to AddRange fixes the menu order, and the texts set
        /// here are overwritten in SetupContextMenu. contextMenuStrip and notifyIcon are created
        /// with components, so disposing components in Dispose disposes them too.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.menuItemDisplayUploadStatus = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.menuItemCaptureImage = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemCaptureGif = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.menuItemMyImages = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemSettings = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemHelp = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.menuItemExit = new System.Windows.Forms.ToolStripMenuItem();
            this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.menuItemCaptureInstantReplay = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStrip.SuspendLayout();
            // 
            // contextMenuStrip
            // 
            this.contextMenuStrip.ImageScalingSize = new System.Drawing.Size(32, 32);
            this.contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItemDisplayUploadStatus,
            this.toolStripSeparator1,
            this.menuItemCaptureImage,
            this.menuItemCaptureGif,
            this.menuItemCaptureInstantReplay,
            this.toolStripSeparator2,
            this.menuItemMyImages,
            this.menuItemSettings,
            this.menuItemHelp,
            this.toolStripSeparator3,
            this.menuItemExit});
            this.contextMenuStrip.Name = "contextMenuStrip";
            this.contextMenuStrip.Size = new System.Drawing.Size(306, 274);
            // 
            // menuItemDisplayUploadStatus
            // 
            this.menuItemDisplayUploadStatus.Name = "menuItemDisplayUploadStatus";
            this.menuItemDisplayUploadStatus.Size = new System.Drawing.Size(305, 36);
            this.menuItemDisplayUploadStatus.Text = "toolStripMenuItem1";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(302, 6);
            // 
            // menuItemCaptureImage
            // 
            this.menuItemCaptureImage.Name = "menuItemCaptureImage";
            this.menuItemCaptureImage.Size = new System.Drawing.Size(305, 36);
            // 
            // menuItemCaptureGif
            // 
            this.menuItemCaptureGif.Name = "menuItemCaptureGif";
            this.menuItemCaptureGif.Size = new System.Drawing.Size(305, 36);
            this.menuItemCaptureGif.Text = "toolStripMenuItem1";
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(302, 6);
            // 
            // menuItemMyImages
            // 
            this.menuItemMyImages.Name = "menuItemMyImages";
            this.menuItemMyImages.Size = new System.Drawing.Size(305, 36);
            this.menuItemMyImages.Text = "toolStripMenuItem1";
            // 
            // menuItemSettings
            // 
            this.menuItemSettings.Name = "menuItemSettings";
            this.menuItemSettings.Size = new System.Drawing.Size(305, 36);
            this.menuItemSettings.Text = "toolStripMenuItem1";
            // 
            // menuItemHelp
            // 
            this.menuItemHelp.Name = "menuItemHelp";
            this.menuItemHelp.Size = new System.Drawing.Size(305, 36);
            this.menuItemHelp.Text = "toolStripMenuItem1";
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(302, 6);
            // 
            // menuItemExit
            // 
            this.menuItemExit.Name = "menuItemExit";
            this.menuItemExit.Size = new System.Drawing.Size(305, 36);
            this.menuItemExit.Text = "toolStripMenuItem1";
            // 
            // notifyIcon
            // 
            this.notifyIcon.ContextMenuStrip = this.contextMenuStrip;
            this.notifyIcon.Text = "notifyIcon1";
            this.notifyIcon.Visible = true;
            // 
            // menuItemCaptureInstantReplay
            // 
            this.menuItemCaptureInstantReplay.Name = "menuItemCaptureInstantReplay";
            this.menuItemCaptureInstantReplay.Size = new System.Drawing.Size(32, 19);
            this.menuItemCaptureInstantReplay.Text = "toolStripMenuItem1";
            this.contextMenuStrip.ResumeLayout(false);

        }
    }
}
