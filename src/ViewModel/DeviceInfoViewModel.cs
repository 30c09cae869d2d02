/*
 * Builds the data for a device-information view of one connected device, found by its serial
 * number: basic attributes, battery text and a disk-usage breakdown drawn as proportional bar
 * segments. The constructor looks the device up through the manager singleton and puts the view
 * into its loading state. LoadDeviceInfo then fills the image and the basic attributes
 * synchronously. It also starts a worker thread that waits for the music database and then, on the
 * UI dispatcher, computes capacity, per-category sizes and bar widths. The reload command opens a
 * modal loading dialog whose refresh event runs the same pipeline with a full device refresh and
 * closes the dialog when done. Category totals are handed from StatisticsMusicSize to
 * LoadRectImage through private fields, so the order LoadCapacityInfo, StatisticsMusicSize,
 * LoadRectImage matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using CalrivioPodLib;
using CalrivioPodLib.Databinding;
using CalrivioPodLib.IPodDevice.FileSystems;

using PhoneBrowseUI.Utilities;
using PhoneBrowseUI.View.Dialog;
using System.Windows;
using CalrivioPodLib.Parsers.iTunesDB;
using PhoneBrowseUI.View;
using System.ComponentModel;
using System.Threading;

namespace PhoneBrowseUI.ViewModel
{
    /// <summary>
    /// Every bindable property below raises OnPropertyChanged with its own name on each set, even
    /// when the value is unchanged, so assigning a property always refreshes its bindings.
    /// </summary>
    class DeviceInfoViewModel : ViewModelBase
    {
        /// <summary>
        /// Keeps the serial number given to the constructor; it stays empty when the constructor
        /// got null or an empty string.
        /// </summary>
        string _serialnumber = "";

        /// <summary>
        /// Device handle used by every loading method; it stays null when no serial number was
        /// given, and only LoadDeviceInfo checks for that before using it.
        /// </summary>
        private IPod ipod = null;

        /// <summary>
        /// With an empty serial number, nothing is looked up and all properties keep their field
        /// defaults; otherwise the device is fetched and the view is switched to its loading state.
        /// </summary>
        public DeviceInfoViewModel(string Serialnumber)
        {
            if (!string.IsNullOrEmpty(Serialnumber))
            {
                _serialnumber = Serialnumber;
                ipod = CalrivioPodLib.CPod.CIPodManager.getInstence().GetCIPodByKey(Serialnumber);
                // Resets capacity to the -1 sentinels and shows the loading panel before any data
                // exists, so the view never shows zero sizes as real values.
                SetInitializedSize();
            }
        }

        #region 属性

        #region 手机基本信息

        private string _deviceName;
        public string DeviceName
        {
            get { return _deviceName; }
            set
            {
                _deviceName = value;
                OnPropertyChanged("DeviceName");
            }
        }

        private string _deviceImg;
        public string DeviceImg
        {
            get { return _deviceImg; }
            set
            {
                _deviceImg = value;
                OnPropertyChanged("DeviceImg");
            }
        }

        private string _familyName;
        public string FamilyName
        {
            get { return _familyName; }
            set
            {
                _familyName = value;
                OnPropertyChanged("FamilyName");
            }
        }

        private string _deviceType;
        public string DeviceType
        {
            get { return _deviceType; }
            set
            {
                _deviceType = value;
                OnPropertyChanged("DeviceType");
            }
        }

        /// <summary>
        /// LoadDeviceBaseInfo sets this height to 17 to show the color row, or to 0 together with a
        /// zero margin to collapse it; the battery and phone-number rows use the same height and
        /// margin pairs.
        /// </summary>
        private double _deviceColorPanelHeight;
        public double DeviceColorPanelHeight
        {
            get { return _deviceColorPanelHeight; }
            set
            {
                _deviceColorPanelHeight = value;
                OnPropertyChanged("DeviceColorPanelHeight");
            }
        }

        /// <summary>
        /// The default top margin of 19 applies while the row is shown; LoadDeviceBaseInfo replaces
        /// it with zero when the row is collapsed, so that no empty gap remains.
        /// </summary>
        private Thickness _deviceColorPanelMargin = new Thickness(0, 19, 0, 0);
        public Thickness DeviceColorPanelMargin
        {
            get { return _deviceColorPanelMargin; }
            set
            {
                _deviceColorPanelMargin = value;
                OnPropertyChanged("DeviceColorPanelMargin");
            }
        }

        private string _deviceColor;
        public string DeviceColor
        {
            get { return _deviceColor; }
            set
            {
                _deviceColor = value;
                OnPropertyChanged("DeviceColor");
            }
        }

        private double _batteryPanelHeight;
        public double BatteryPanelHeight
        {
            get { return _batteryPanelHeight; }
            set
            {
                _batteryPanelHeight = value;
                OnPropertyChanged("BatteryPanelHeight");
            }
        }

        private Thickness _batteryPanelMargin = new Thickness(0, 19, 0, 0);
        public Thickness BatteryPanelMargin
        {
            get { return _batteryPanelMargin; }
            set
            {
                _batteryPanelMargin = value;
                OnPropertyChanged("BatteryPanelMargin");
            }
        }

        private string _battery;
        public string Battery
        {
            get { return _battery; }
            set
            {
                _battery = value;
                OnPropertyChanged("Battery");
            }
        }

        private string _serialNumber;
        public string SerialNumber
        {
            get { return _serialNumber; }
            set
            {
                _serialNumber = value;
                OnPropertyChanged("SerialNumber");
            }
        }

        private string _version;
        public string Version
        {
            get { return _version; }
            set
            {
                _version = value;
                OnPropertyChanged("Version");
            }
        }

        private double _phoneNumberPanelHeight;
        public double PhoneNumberPanelHeight
        {
            get { return _phoneNumberPanelHeight; }
            set
            {
                _phoneNumberPanelHeight = value;
                OnPropertyChanged("PhoneNumberPanelHeight");
            }
        }

        private Thickness _phoneNumberPanelMargin = new Thickness(0, 19, 0, 0);
        public Thickness PhoneNumberPanelMargin
        {
            get { return _phoneNumberPanelMargin; }
            set
            {
                _phoneNumberPanelMargin = value;
                OnPropertyChanged("PhoneNumberPanelMargin");
            }
        }

        private string _phoneNumber;
        public string PhoneNumber
        {
            get { return _phoneNumber; }
            set
            {
                _phoneNumber = value;
                OnPropertyChanged("PhoneNumber");
            }
        }

        private double _wifiConnectionPanelHeight;
        public double WifiConnectionPanelHeight
        {
            get { return _wifiConnectionPanelHeight; }
            set
            {
                _wifiConnectionPanelHeight = value;
                OnPropertyChanged("WifiConnectionPanelHeight");
            }
        }

        private Thickness _wifiConnectionPanelMargin = new Thickness(0, 19, 0, 0);
        public Thickness WifiConnectionPanelMargin
        {
            get { return _wifiConnectionPanelMargin; }
            set
            {
                _wifiConnectionPanelMargin = value;
                OnPropertyChanged("WifiConnectionPanelMargin");
            }
        }

        private bool _wifiConnection;
        public bool WifiConnection
        {
            get { return _wifiConnection; }
            set
            {
                _wifiConnection = value;
                OnPropertyChanged("WifiConnection");
            }
        }
        #endregion


        #region 磁盘容量信息

        /// <summary>
        /// Capacity, Used and Free hold -1 while loading (set by SetInitializedSize) and real
        /// figures after LoadCapacityInfo, where Used is always derived as Capacity minus Free.
        /// </summary>
        private long _capacity;

        public long Capacity
        {
            get { return _capacity; }
            set
            {
                _capacity = value;
                OnPropertyChanged("Capacity");
            }
        }

        private long _used;

        public long Used
        {
            get { return _used; }
            set
            {
                _used = value;
                OnPropertyChanged("Used");
            }
        }

        private long _free;
        public long Free
        {
            get { return _free; }
            set
            {
                _free = value;
                OnPropertyChanged("Free");
            }
        }

        /// <summary>
        /// The size properties in this group are the per-category figures shown next to the bar;
        /// LoadRectImage copies them from the private totals and the device info.
        /// </summary>
        private long _systemSize;//System数据容量
        public long SystemSize
        {
            get { return _systemSize; }
            set
            {
                _systemSize = value;
                OnPropertyChanged("SystemSize");
            }
        }
        private long _audioSize;//音频数据容量
        public long AudioSize
        {
            get { return _audioSize; }
            set
            {
                _audioSize = value;
                OnPropertyChanged("AudioSize");
            }
        }

        private long _videoSize;//视频数据容量
        public long VideoSize
        {
            get { return _videoSize; }
            set
            {
                _videoSize = value;
                OnPropertyChanged("VideoSize");
            }
        }
        private long _ringtoneSize;//铃声
        public long RingtoneSize
        {
            get { return _ringtoneSize; }
            set
            {

                _ringtoneSize = value;
                OnPropertyChanged("RingtoneSize");
            }
        }
        private long _booksSize;//图书 书籍
        public long BooksSize
        {
            get { return _booksSize; }
            set
            {
                _booksSize = value;
                OnPropertyChanged("BooksSize");
            }
        }
        private long _appsSize;//应用程序
        public long AppsSize
        {
            get { return _appsSize; }
            set
            {
                _appsSize = value;
                OnPropertyChanged("AppsSize");
            }
        }
        private long _othersSize;//其他
        public long OthersSize
        {
            get { return _othersSize; }
            set
            {
                _othersSize = value;
                OnPropertyChanged("OthersSize");
            }
        }


        /// <summary>
        /// Pixel widths of the bar segments, each a share of a 698-wide bar, with any positive
        /// width below 5 raised to 5 by ConvertsWidth; ClearRectWidth zeroes them all.
        /// </summary>
        private double _systemWidth;
        public double SystemWidth
        {
            get { return _systemWidth; }
            set
            {
                _systemWidth = value;
                OnPropertyChanged("SystemWidth");
            }
        }

        private double _audioWidth;
        public double AudioWidth
        {
            get { return _audioWidth; }
            set
            {
                _audioWidth = value;
                OnPropertyChanged("AudioWidth");
            }
        }

        private double _videoWidth;
        public double VideoWidth
        {
            get { return _videoWidth; }
            set
            {
                _videoWidth = value;
                OnPropertyChanged("VideoWidth");
            }
        }
        private double _ringtonesWidth;
        public double RingtonesWidth
        {
            get { return _ringtonesWidth; }
            set
            {
                _ringtonesWidth = value;
                OnPropertyChanged("RingtonesWidth");
            }
        }
        private double _booksWidth;
        public double BooksWidth
        {
            get { return _booksWidth; }
            set
            {
                _booksWidth = value;
                OnPropertyChanged("BooksWidth");
            }
        }
        private double _appsWidth;
        public double AppsWidth
        {
            get { return _appsWidth; }
            set
            {
                _appsWidth = value;
                OnPropertyChanged("AppsWidth");
            }
        }
        private double _othersWidth;
        public double OthersWidth
        {
            get { return _othersWidth; }
            set
            {
                _othersWidth = value;
                OnPropertyChanged("OthersWidth");
            }
        }

        /// <summary>
        /// LoadingPanel and SizePanel are always switched together in opposite states:
        /// SetInitializedSize shows loading, and the worker's dispatcher callbacks show the sizes.
        /// </summary>
        private Visibility _loadingPanel = Visibility.Hidden;
        public Visibility LoadingPanel
        {
            get
            {
                return _loadingPanel;
            }
            set
            {
                _loadingPanel = value;
                OnPropertyChanged("LoadingPanel");
            }
        }

        private Visibility _sizePanel;
        public Visibility SizePanel
        {
            get
            {
                return _sizePanel;
            }
            set
            {
                _sizePanel = value;
                OnPropertyChanged("SizePanel");
            }
        }

        /// <summary>
        /// Filled from a resource format string in LoadDeviceBaseInfo, with "iOS" inserted for iOS
        /// devices and an empty string otherwise.
        /// </summary>
        private string _versionTitle = "";
        public string VersionTitle
        {
            get
            {
                return _versionTitle;
            }
            set
            {
                _versionTitle = value;
                OnPropertyChanged("VersionTitle");
            }
        }

        /// <summary>
        /// Books and apps legend entries keep a right and top margin when visible; LoadRectImage
        /// sets them to zero when the category is not shown, so hidden entries take no space.
        /// </summary>
        private Thickness _booksPanelMargin = new Thickness(0, 5, 7, 0);
        public Thickness BooksPanelMargin
        {
            get { return _booksPanelMargin; }
            set
            {
                _booksPanelMargin = value;
                OnPropertyChanged("BooksPanelMargin");
            }
        }

        private Thickness _appsPanelMargin = new Thickness(0, 5, 7, 0);
        public Thickness AppsPanelMargin
        {
            get { return _appsPanelMargin; }
            set
            {
                _appsPanelMargin = value;
                OnPropertyChanged("AppsPanelMargin");
            }
        }

        /// <summary>
        /// Legend entry widths: LoadRectImage sets each to 0 when its category size is 0 (hiding
        /// the entry) and to 160, or 180 for ringtones, otherwise.
        /// </summary>
        private double _ringtonePanelWidth;
        public double RingtonePanelWidth
        {
            get { return _ringtonePanelWidth; }
            set
            {
                _ringtonePanelWidth = value;
                OnPropertyChanged("RingtonePanelWidth");
            }
        }
        private double _booksPanelWidth;
        public double BooksPanelWidth
        {
            get { return _booksPanelWidth; }
            set
            {
                _booksPanelWidth = value;
                OnPropertyChanged("BooksPanelWidth");
            }
        }
        private double _appsPanelWidth;
        public double AppsPanelWidth
        {
            get { return _appsPanelWidth; }
            set
            {
                _appsPanelWidth = value;
                OnPropertyChanged("AppsPanelWidth");
            }
        }
        private double _systemPanelWidth;
        public double SystemPanelWidth
        {
            get { return _systemPanelWidth; }
            set
            {
                _systemPanelWidth = value;
                OnPropertyChanged("SystemPanelWidth");
            }
        }
        private double _audioPanelWidth;
        public double AudioPanelWidth
        {
            get { return _audioPanelWidth; }
            set
            {
                _audioPanelWidth = value;
                OnPropertyChanged("AudioPanelWidth");
            }
        }
        private double _videoPanelWidth;
        public double VideoPanelWidth
        {
            get { return _videoPanelWidth; }
            set
            {
                _videoPanelWidth = value;
                OnPropertyChanged("VideoPanelWidth");
            }
        }

        private double _othersPanelWidth;
        public double OthersPanelWidth
        {
            get { return _othersPanelWidth; }
            set
            {
                _othersPanelWidth = value;
                OnPropertyChanged("OthersPanelWidth");
            }
        }

        /// <summary>
        /// Made visible when a refresh starts and hidden by LoadRectImage once the bar ratios have
        /// been computed.
        /// </summary>
        private Visibility _isProgressShowLoadTips;
        public Visibility IsProgressShowLoadTips
        {
            get
            {
                return _isProgressShowLoadTips;
            }
            set
            {
                _isProgressShowLoadTips = value;
                OnPropertyChanged("IsProgressShowLoadTips");
            }
        }

        private ICommand _reloadUsage;
        public ICommand ReloadUsage
        {
            get
            {
                // Each read returns a new command that runs RefreshDeviceInfo, so the reload
                // button always opens the modal loading dialog.
                return new RelayCommand(param => this.RefreshDeviceInfo());
            }
            set
            {
                _reloadUsage = value;
                OnPropertyChanged("ReloadUsage");
            }
        }

        #endregion

        #endregion

        #region MyRegion
        #region 加载设备信息

        /// <summary>
        /// Entry point called after construction; it does nothing when the device was not found.
        /// Image and base info load synchronously, while capacity is loaded once here and again by
        /// the worker after the music database is ready.
        /// </summary>
        public void LoadDeviceInfo()
        {
            if (ipod != null)
            {
                //加载设备图片
                LoadDeviceImage();

                //加载设备基本属性
                LoadDeviceBaseInfo();
                LoadCapacityInfo();
                // False makes the worker wait for the existing music database instead of forcing a
                // full device and music refresh.
                LoadDeviceCapacityDetail(false);
            }
        }

        /// <summary>
        /// Opens a modal loading dialog; ShowDialog blocks here until the refresh handler closes
        /// the dialog from the UI dispatcher once the worker has finished.
        /// </summary>
        public void RefreshDeviceInfo()
        {
            MessageView oneView = new MessageView();

            oneView.Owner = (Window)MainWindowManager.getInstence().MainWindowObject;

            string msg = LanguageResManager.GetResourceValue("MSG_Loading");
            var twoViewModel = new MessageViewModel(msg);
            twoViewModel.IsRefreshDate = true;
            // The handler casts its sender to MessageViewModel and closes the dialog through it,
            // so the dialog's context must be this view model.
            twoViewModel.RefreshEvent += new MessageViewModel.RefreshEventHandler(messageviewmodel_RefreshEvent);
            oneView.DataContext = twoViewModel;
            oneView.Owner = (Window)MainWindowManager.getInstence().MainWindowObject;
            oneView.ShowDialog();
        }

        /// <summary>
        /// Runs on the UI thread: it resets sizes and bar widths to the loading state, then
        /// refreshes the device on a worker thread so the dialog stays responsive.
        /// </summary>
        void messageviewmodel_RefreshEvent(Object sender)
        {
            SetInitializedSize();
            ClearRectWidth();

            Battery = "loading...";
            IsProgressShowLoadTips = Visibility.Visible;
            Thread thread = new Thread(() =>
            {
                // Any failure in the refresh is ignored so that EndSync and the UI update below
                // still run, and the dialog is always closed.
                try
                {
                    ipod.RefreshDeviceInfo();
                    ipod.RefreshMusic();
                }
                catch (Exception)
                {
                }
                // Called after the refresh whether or not it threw, the same way as in
                // LoadDeviceCapacityDetail.
                ipod.EndSync();
                // Bound properties and the dialog belong to the UI thread, so the update is
                // marshalled there; Invoke blocks the worker until the update finishes.
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    SizePanel = Visibility.Visible;
                    LoadingPanel = Visibility.Hidden;

                    LoadBattery();
                    LoadCapacityInfo();
                    StatisticsMusicSize();
                    LoadRectImage();
                    MessageViewModel t1 = sender as MessageViewModel;
                    // Closing the dialog ends the ShowDialog call in RefreshDeviceInfo.
                    t1.MessageViewObject.Close();
                }));
            });
            thread.Start();
        }

        //重新统计当前设备容量
        private void LoadDeviceCapacityDetail(bool IsReLoad)
        {
            // The worker does either a full refresh (IsReLoad true) or just waits for the music
            // database (false). Library exceptions of the base type are shown as a modal OK
            // message on the UI thread; then EndSync runs and the size display is rebuilt.
            ThreadStart ts = new ThreadStart(() =>
            {

                if (IsReLoad)
                {
                    try
                    {
                        ipod.RefreshDeviceInfo();
                        ipod.RefreshMusic();
                    }
                    catch (CalrivioPodLib.Exceptions.BaseCalrivioTransLibException e)
                    {
                        // Invoke is synchronous and ShowDialog blocks, so the worker waits until
                        // the user dismisses the error before it reaches EndSync.
                        System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            MessageView oneViewObj = new MessageView();
                            // The message id selects a localized format string whose placeholders
                            // are filled from MsgParas, for example "{0} failed" with parameter
                            // "X" gives "X failed".
                            var msg = string.Format(LanguageResManager.GetResourceValue(e.MessageId), e.MsgParas);
                            MessageViewModel oneViewModelObj = new MessageViewModel(msg, ButtonType.Ok);
                            oneViewObj.DataContext = oneViewModelObj;
                            oneViewObj.Owner = (Window)MainWindowManager.getInstence().MainWindowObject;
                            oneViewObj.ShowDialog();
                        }));
                    }
                }
                else
                {
                    try
                    {
                        ipod.WaitForMusicDBReady();
                    }
                    catch (CalrivioPodLib.Exceptions.BaseCalrivioTransLibException e)
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            MessageView oneViewObj = new MessageView();
                            var msg = string.Format(LanguageResManager.GetResourceValue(e.MessageId), e.MsgParas);
                            MessageViewModel oneViewModelObj = new MessageViewModel(msg, ButtonType.Ok);
                            oneViewObj.DataContext = oneViewModelObj;
                            oneViewObj.Owner = (Window)MainWindowManager.getInstence().MainWindowObject;
                            oneViewObj.ShowDialog();
                        }));
                    }
                }
                // Reached after either branch, including after an error message, so the sync is
                // always ended before the display is rebuilt.
                ipod.EndSync();
                // Loading order matters: StatisticsMusicSize fills the media totals and
                // LoadCapacityInfo fills DiskTotalCapacity, and LoadRectImage reads both to size
                // the bar.
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    SizePanel = Visibility.Visible;
                    LoadingPanel = Visibility.Hidden;

                    LoadBattery();
                    LoadCapacityInfo();
                    StatisticsMusicSize();
                    LoadRectImage();
                }));
            });

            Thread thread = new Thread(ts);
            thread.Start();
        }

        /// <summary>
        /// The -1 values mark capacity as not yet known. The sizes panel is hidden behind the
        /// loading panel, and legend widths are zeroed so no stale entries show during loading.
        /// </summary>
        private void SetInitializedSize()
        {

            Capacity = -1;
            Free = -1;
            Used = -1;

            SizePanel = Visibility.Hidden;
            LoadingPanel = Visibility.Visible;

            SystemPanelWidth = 0;
            AudioPanelWidth = 0;
            VideoPanelWidth = 0;
            BooksPanelWidth = 0;
            AppsPanelWidth = 0;
            OthersPanelWidth = 0;

        }

        #endregion

        #region 初始化磁盘宽度

        /// <summary>
        /// Called only by the refresh handler, so bar segments from the previous load do not stay
        /// visible while new data is fetched.
        /// </summary>
        private void ClearRectWidth()
        {
            SystemWidth = 0;
            AudioWidth = 0;
            VideoWidth = 0;
            RingtonesWidth = 0;
            BooksWidth = 0;
            AppsWidth = 0;
            OthersWidth = 0;
        }

        #endregion

        #endregion


        #region 加载设备非容量信息

        /// <summary>
        /// Builds the resource key from the family enum's name (a family named X gives "Image_X")
        /// and falls back to "Image_default" when that resource is empty.
        /// </summary>
        private void LoadDeviceImage()
        {
            string img = string.Format("Image_{0}", ipod.DeviceInfo.Family.ToString());
            string value = LanguageResManager.GetResourceValue(img);
            if (!string.IsNullOrEmpty(value))
            {
                DeviceImg = value;
            }
            else
            {
                DeviceImg = LanguageResManager.GetResourceValue("Image_default");
            }
        }

        private void LoadDeviceBaseInfo()
        {
            DeviceName = ipod.DeviceInfo.DeviceName;
            // FamilyName takes its text from DeviceType, while DeviceType below takes its text
            // from Family.
            FamilyName = ipod.DeviceInfo.DeviceType.ToString();
            SerialNumber = ipod.DeviceInfo.SerialNumber;

            string deviceType = ipod.DeviceInfo.Family.ToString();
            if (!string.IsNullOrEmpty(deviceType))
            {
                // Enum names use underscores, so "A_B" is shown as "A B".
                deviceType = deviceType.Replace("_", " ");
            }
            DeviceType = deviceType;

            string versionvalue = LanguageResManager.GetResourceValue("DeviceInfo_Text_Version");
            // The version label's format string gets "iOS" inserted only for iOS devices.
            if (ipod.DeviceInfo.IsIosDevice)
            {
                VersionTitle = string.Format(versionvalue, "iOS");
            }
            else
            {
                VersionTitle = string.Format(versionvalue, string.Empty);
            }

            Version = ipod.DeviceInfo.Version;

            #region IOS设备参数
            if (ipod.DeviceInfo.IsIosDevice)
            {
                string devicecolor = ipod.DeviceInfo.DeviceColor;
                if (string.IsNullOrEmpty(devicecolor))
                {
                    devicecolor = LanguageResManager.GetResourceValue("DeviceInfo_DeviceDefualtColor");
                }
                // The first letter is upper-cased unless it is an "i" of either case, which is
                // kept as is; for example "white" becomes "White".
                string subcolor = devicecolor.Substring(0, 1);
                if (subcolor.ToLower() != "i")
                {
                    subcolor = subcolor.ToUpper();
                    devicecolor = devicecolor.Remove(0, 1);
                    devicecolor = subcolor + devicecolor;
                }
                DeviceColor = devicecolor;
                PhoneNumber = ipod.DeviceInfo.PhoneNumber;
                LoadBattery();

                DeviceColorPanelHeight = 17;
                BatteryPanelHeight = 17;

                // iPad and iPod types have their phone-number row collapsed; other iOS devices
                // show it at height 17.
                if (ipod.DeviceInfo.DeviceType == DeviceTypeEnum.Ipad || ipod.DeviceInfo.DeviceType == DeviceTypeEnum.Ipod)
                {
                    PhoneNumberPanelHeight = 0;
                    PhoneNumberPanelMargin = new Thickness(0);
                }
                else
                {
                    PhoneNumberPanelHeight = 17;
                }
            }
            else
            {
                // Non-iOS devices collapse the color, battery and phone-number rows with both
                // height and margin set to zero.
                DeviceColorPanelHeight = 0;
                BatteryPanelHeight = 0;
                PhoneNumberPanelHeight = 0;
                DeviceColorPanelMargin = new Thickness(0);
                BatteryPanelMargin = new Thickness(0);
                PhoneNumberPanelMargin = new Thickness(0);
            }

            #endregion
        }



        #endregion

        #region 加载磁盘容量信息
        /// <summary>
        /// Formats the charge level as a percentage, with a "Charging " prefix while charging; for
        /// example, 80 while charging gives "Charging 80%", and otherwise "80%".
        /// </summary>
        private void LoadBattery()
        {
            int capacity = ipod.DeviceInfo.CurrentCapacity;
            if (ipod.DeviceInfo.BarreyCharging)
            {
                Battery = "Charging " + ipod.DeviceInfo.CurrentCapacity + "%";
            }
            else
            {
                Battery = ipod.DeviceInfo.CurrentCapacity + "%";
            }
        }
        /// <summary>
        /// Shared totals passed from LoadCapacityInfo and StatisticsMusicSize to LoadRectImage.
        /// Book and ringtone totals are only assigned for iOS devices, so they stay 0 for others.
        /// </summary>
        private long DiskTotalCapacity, MusicTotalSize, MovieTotalSize, RingTonesSize, BooksTotalSize;
        private void LoadCapacityInfo()
        {
            DiskTotalCapacity = ipod.DeviceInfo.TotalDiskCapacity; 
            Capacity = DiskTotalCapacity;
            Free = ipod.DeviceInfo.TotalDataAvailable;
            // For example, a capacity of 64,000 and free space of 20,000 give a Used value of
            // 44,000.
            Used = Capacity - Free;
        }

        /// <summary>
        /// Sums file sizes per media category over tracks whose file exists; when the track list is
        /// null, the totals keep their earlier values, which are 0 on the first load.
        /// </summary>
        private void StatisticsMusicSize()
        {
            if (ipod.Tracks != null)
            {
                DataBoundList<Track> _ListTrack = ipod.Tracks.BindingList;

                // Music counts every existing track that is neither an EPUB or PDF book nor a
                // video, so ringtone-type tracks are included here as well as in RingTonesSize.
                MusicTotalSize = _ListTrack.Where(me => me.MediaType != MediaTypeEnum.EpubBook
                    && me.MediaType != MediaTypeEnum.PdfBook
                    && !me.IsVideo && me.FileIsExist).Sum(p => p.FileSize.ByteCount);

                MovieTotalSize = _ListTrack.Where(me => me.IsVideo && me.FileIsExist).Sum(p => p.FileSize.ByteCount);

                if (ipod.DeviceInfo.IsIosDevice)
                {
                    // Books are EPUB and PDF tracks together; this and the ringtone sum run only
                    // for iOS devices.
                    BooksTotalSize = _ListTrack.Where(me => (me.MediaType == MediaTypeEnum.EpubBook || me.MediaType == MediaTypeEnum.PdfBook) && me.FileIsExist).Sum(p => p.FileSize.ByteCount);

                    RingTonesSize = _ListTrack.Where(me => me.MediaType == MediaTypeEnum.Ringtone && me.FileIsExist).Sum(p => p.FileSize.ByteCount);

                }
            }
        }

        /// <summary>
        /// Turns the totals into displayed sizes, legend visibility and bar widths. Any exception
        /// ends the update silently and leaves the earlier values in place.
        /// </summary>
        private void LoadRectImage()
        {
            try
            {
                #region 获取数据容量
                long total = ipod.DeviceInfo.TotalSystemCapacity;
                long mobileusage = 0;
                long avTotalSize = ipod.DeviceInfo.TotalDataAvailable;

                SystemSize = total;
                AudioSize = MusicTotalSize;
                VideoSize = MovieTotalSize;
                RingtoneSize = RingTonesSize;
                BooksSize = BooksTotalSize;

                if (ipod.DeviceInfo.IsIosDevice)
                {
                    mobileusage = (long)ipod.DeviceInfo.MobileApplicationUsage;
                    // Others is whatever remains of the disk after system, apps, media and free
                    // space; for example, 64 - 8 - 10 - 5 - 3 - 1 - 30 - 0.5 = 6.5 in any one
                    // unit.
                    OthersSize = DiskTotalCapacity - total - mobileusage - MusicTotalSize - MovieTotalSize - BooksTotalSize - avTotalSize - RingTonesSize;
                    AppsSize = mobileusage;
                    BooksPanelMargin = new Thickness(0, 5, 7, 0);
                    if (AppsSize > 0)
                    {
                        AppsPanelMargin = new Thickness(0, 5, 7, 0);
                    }
                    else
                    {
                        AppsPanelMargin = new Thickness(0);
                    }
                }
                else
                {
                    // Non-iOS devices have no apps, books or ringtones in the sum. The system
                    // capacity is still subtracted before SystemSize is zeroed for display.
                    OthersSize = DiskTotalCapacity - total - MusicTotalSize - MovieTotalSize - avTotalSize;
                    SystemSize = 0;
                    BooksSize = 0;
                    AppsSize = 0;
                    BooksPanelMargin = new Thickness(0);
                    AppsPanelMargin = new Thickness(0);
                }

                // A zero size hides the legend entry by giving it width 0, and any other value
                // shows it at a fixed width.
                SystemPanelWidth = SystemSize == 0 ? 0 : 160;
                AppsPanelWidth = AppsSize == 0 ? 0 : 160;
                AudioPanelWidth = AudioSize == 0 ? 0 : 160;
                VideoPanelWidth = VideoSize == 0 ? 0 : 160;
                RingtonePanelWidth = RingtoneSize == 0 ? 0 : 180;
                BooksPanelWidth = BooksSize == 0 ? 0 : 160;
                OthersPanelWidth = OthersSize == 0 ? 0 : 160;

                // Each share is the category size over DiskTotalCapacity, rounded to 4 decimals;
                // for example, 8 of 64 gives 0.125, which maps to 87.25 pixels of the 698-wide
                // bar.
                double SystemCapacity = Math.Round(total / (double)DiskTotalCapacity, 4);

                double AppSize=Math.Round(mobileusage / (double)DiskTotalCapacity, 4);

                double musicCapacity = Math.Round(MusicTotalSize / (double)DiskTotalCapacity, 4);

                double movieCapacity = Math.Round(MovieTotalSize / (double)DiskTotalCapacity, 4);

                double ringtoneCapacity = Math.Round(RingTonesSize / (double)DiskTotalCapacity, 4);

                double bookCapacity = Math.Round(BooksTotalSize / (double)DiskTotalCapacity, 4);

                double otherCapacity = Math.Round(OthersSize / (double)DiskTotalCapacity, 4);

                // Hidden here, after all ratios are computed, so an exception thrown earlier in
                // the block leaves the loading tip visible.
                IsProgressShowLoadTips = Visibility.Hidden;
                double rectwidth = 698;
                SystemWidth = ConvertsWidth(rectwidth * SystemCapacity);
                AudioWidth = ConvertsWidth(rectwidth * musicCapacity);
                VideoWidth = ConvertsWidth(rectwidth * movieCapacity);
                RingtonesWidth = ConvertsWidth(rectwidth * ringtoneCapacity);
                BooksWidth = ConvertsWidth(rectwidth * bookCapacity);
                AppsWidth = ConvertsWidth(rectwidth * AppSize);
                OthersWidth = ConvertsWidth(rectwidth * otherCapacity);
                #endregion
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Raises any positive width below 5 to 5 so tiny categories stay visible; for example, a
        /// ratio of 0.0005 gives 0.349, which becomes 5, while 0 and negative widths are returned
        /// unchanged.
        /// </summary>
        private double ConvertsWidth(double RectWidth)
        {
            if (RectWidth > 0 && RectWidth < 5)
            {
                return 5;
            }
            return RectWidth;
        }

        #endregion


    }
}
