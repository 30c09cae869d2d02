/*
 * Builds a contact editor window that either starts with blank rows for a new contact or fills
 * rows from the selected contact of a ContactViewModel, then turns the edited fields back into
 * nested dictionaries for that view model. Each detail line is a NumbersControl placed in one
 * stack panel per category, routed by the AddPhoneNumber overloads; birthday and notes share one
 * panel. On save, Button_Click picks the insert or modify path, AddAllInfro gathers the name block
 * and every category into one dictionary, and the AddSingleInfo overloads build each child record,
 * keyed by its existing DicKey or by the running numberIndex counter. The result is stored in the
 * view model's NeedAddedDic before the window closes and the matching insert or modify event is
 * raised.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using PhoneBrowseUI.Controls;
using PhoneBrowseUI.View.Windows.MessageModifyWindow.ToolControls;
using PhoneBrowseUI.Utilities;
using PhoneBrowseUI.ViewModel.MessageControlVM;
using ToolsHelper.SysLog;

namespace PhoneBrowseUI.View.Windows.MessageModifyWindow
{
    /// <summary>
    /// ContactModifyWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ContactModifyWindow : Window
    {
        public List<string> phoneNumberLabels = new List<string>();
        /// <summary>
        /// Shared with the caller: the save path writes NeedAddedDic on it and raises its insert or
        /// modify event, and the modify path reads its selectedItem to fill the form.
        /// </summary>
        public ContactViewModel contactVM;
        private ContactDetailViewModel contactDetailVM;
        /// <summary>
        /// Set only by the two-argument constructor; Button_Click uses it to choose between
        /// building an insert payload and a modify payload.
        /// </summary>
        private bool isModifyWindow;

        /// <summary>
        /// Running key for child records that have no DicKey. AddAllInfo resets it to 0 for every
        /// category, so new rows in each category are keyed "0", "1", ... on their own. Example:
        /// two new phone rows and one new email row give phone keys "0" and "1" and email key "0".
        /// </summary>
        private int numberIndex;
        /// <summary>
        /// Key of the contact being saved: it becomes the outer key of the insert payload and the
        /// single entry of every child record's "contact" list. The modify constructor replaces it
        /// with the edited contact's Key, so child records then point at that existing contact.
        /// </summary>
        private string singlePerIndex = "100";//目前设备一次只添加一条

        /// <summary>
        /// Insert-mode constructor: the form starts with empty rows and the save button keeps its
        /// default caption.
        /// </summary>
        public ContactModifyWindow(ContactViewModel vm)
        {
            InitializeComponent();

            // The same title string is shown in the window's own title label and used as its
            // system title.
            string titleStr = CommonTool.SetWindowTitle();
            this.lblTitle.Content = titleStr;
            this.Title = titleStr;

            this.contactVM = vm;

            // Any exception while building rows is only logged, so the window still opens,
            // possibly with fewer rows than intended.
            try
            {
                InitInsertWindow();
            }
            catch (Exception ex)
            {
                LogMessager.WriteDebug(string.Format("init insert window(contact) error!---StackTrace:{0}---Message:{1}", 
                    ex.StackTrace, ex.Message));
            }
        }

        /// <summary>
        /// Modify-mode constructor. The detail model supplies the contact key used on save, while
        /// InitModifyWindow fills the form from the view model's selectedItem.
        /// </summary>
        public ContactModifyWindow(ContactViewModel vm, ContactDetailViewModel contactDetailModel)
        {
            InitializeComponent();

            string titleStr = CommonTool.SetWindowTitle();
            this.lblTitle.Content = titleStr;
            this.Title = titleStr;

            this.isModifyWindow = true;
            this.contactVM = vm;
            this.contactDetailVM = contactDetailModel;

            singlePerIndex = contactDetailModel.Key;
            // Only the caption changes here; Button_Click decides its path from isModifyWindow,
            // not from this text.
            modifyButton.Content = "Modify";

            try
            {
                InitModifyWindow();
            }
            catch (Exception ex)
            {
                LogMessager.WriteDebug(string.Format("init modify window(contact) error!---StackTrace:{0}---Message:{1}", 
                    ex.StackTrace, ex.Message));
            }
        }

        /// <summary>
        /// While the window is inactive the shadow around MainPanel uses a smaller blur;
        /// ShadowDepth 0 keeps the glow even on all sides instead of offset.
        /// </summary>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            System.Windows.Media.Effects.DropShadowEffect Shadow = new System.Windows.Media.Effects.DropShadowEffect();
            Shadow.Color = Colors.Black;
            Shadow.BlurRadius = 5;
            Shadow.ShadowDepth = 0;
            MainPanel.Effect = Shadow;
        }

        /// <summary>
        /// Restores the wider blur of 8 when the window regains focus; each handler assigns a new
        /// effect object rather than editing the current one.
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            System.Windows.Media.Effects.DropShadowEffect Shadow = new System.Windows.Media.Effects.DropShadowEffect();
            Shadow.Color = Colors.Black;
            Shadow.BlurRadius = 8;
            Shadow.ShadowDepth = 0;
            MainPanel.Effect = Shadow;
        }

        /// <summary>
        /// Lets the user move the window by dragging the header panel; DragMove needs the left
        /// button pressed, which this event ensures.
        /// </summary>
        private void HeadStackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Copies the selected contact into the form: plain text boxes for names and company, and
        /// one NumbersControl per birthday, note and list item, each placed by AddPhoneNumber.
        /// Controls created here align left, while rows added later through the menu align right.
        /// </summary>
        private void InitModifyWindow()
        {
            if (contactVM != null)
            {
                // When the view model or its selection is missing nothing is filled, and the form
                // stays without any rows.
                if (contactVM.selectedItem != null)
                {
                    ContactDetailViewModel detailModel = contactVM.selectedItem;

                    if (detailModel != null)
                    {
                        if (!string.IsNullOrEmpty(detailModel.FirstName))
                        {
                            this.firstnamebox.Text = detailModel.FirstName;
                        }

                        if (!string.IsNullOrEmpty(detailModel.LastName))
                        {
                            this.lastnamebox.Text = detailModel.LastName;
                        }

                        if (!string.IsNullOrEmpty(detailModel.Company))
                        {
                            this.companybox.Text = detailModel.Company;
                        }

                        // Birthday and notes each give at most one row here, and both land in
                        // otherStack, which ImageButton_Click checks before offering those menu
                        // entries again.
                        if (detailModel.Birthdate != null)
                        {
                            NumbersControl numbercontrol = new NumbersControl(this, ContactInfoType.Birthday) 
                            { Margin = new System.Windows.Thickness(0, 10, 0, 0), HorizontalAlignment = System.Windows.HorizontalAlignment.Left };
                            numbercontrol.birthdayPicher.SelectedDate = detailModel.Birthdate;
                            this.AddPhoneNumber(ContactInfoType.Birthday, numbercontrol);
                        }

                        if (!string.IsNullOrEmpty(detailModel.Notes))
                        {
                            NumbersControl numbercontrol = new NumbersControl(this, ContactInfoType.Notes) 
                            { Margin = new System.Windows.Thickness(0, 10, 0, 0), HorizontalAlignment = System.Windows.HorizontalAlignment.Left };
                            numbercontrol.othervaluebox.Text = detailModel.Notes;
                            this.AddPhoneNumber(ContactInfoType.Notes, numbercontrol);
                        }

                        // The raw image bytes are kept in the border's Tag so AddNameInfor can
                        // send them back on save; the brush only shows the decoded bitmap.
                        if (detailModel.Image != null && detailModel.Image.Count() > 0)
                        {
                            BitmapSource image = ImageHelper.GetBitMapSource(detailModel.Image);
                            this.headimagebrush.ImageSource = image;
                            this.imageBord.Tag = detailModel.Image;
                        }

                        // Phone entries with an empty number are skipped; kept rows carry their
                        // Key as DicKey so the saved record reuses that key instead of a generated
                        // index.
                        if (detailModel.PhoneNumberList != null && detailModel.PhoneNumberList.Count > 0)
                        {
                            foreach (var item in detailModel.PhoneNumberList)
                            {
                                if (!string.IsNullOrEmpty(item.Number))
                                {
                                    NumbersControl numbercontrol = new NumbersControl(this, ContactInfoType.PhoneNumber) 
                                    { Margin = new System.Windows.Thickness(0, 10, 0, 0), HorizontalAlignment = System.Windows.HorizontalAlignment.Left };
                                    numbercontrol.DicKey = item.Key;
                                    numbercontrol.numberBox.Text = item.Number;
                                    numbercontrol.typeBlock.Text = item.Type;
                                    // IsDefineLabel marks a user-defined label; on save it turns
                                    // into type "other" plus a "label" entry holding the text.
                                    numbercontrol.IsDefineLabel = item.IsComstomLabel;
                                    this.AddPhoneNumber(ContactInfoType.PhoneNumber, numbercontrol);
                                }
                            }
                        }

                        // Unlike the other lists, every address item gets a row, even one whose
                        // fields are all empty; each field is copied only when it has text.
                        if (detailModel.StreetAddressList != null && detailModel.StreetAddressList.Count > 0)
                        {
                            foreach (var item in detailModel.StreetAddressList)
                            {
                                NumbersControl numbercontrol = new NumbersControl(this, ContactInfoType.Address) 
                                { Margin = new System.Windows.Thickness(0, 10, 0, 0), HorizontalAlignment = System.Windows.HorizontalAlignment.Left };
                                numbercontrol.DicKey = item.Key;

                                if (!string.IsNullOrEmpty(item.Type))
                                {
                                    numbercontrol.typeBlock.Text = item.Type;
                                }
                                if (!string.IsNullOrEmpty(item.Country))
                                {
                                    numbercontrol.countrybox.Text = item.Country;
                                }
                                if (!string.IsNullOrEmpty(item.City))
                                {
                                    numbercontrol.citybox.Text = item.City;
                                }
                                if (!string.IsNullOrEmpty(item.State))
                                {
                                    numbercontrol.provincebox.Text = item.State;
                                }
                                if (!string.IsNullOrEmpty(item.PostalCode))
                                {
                                    numbercontrol.postalcodebox.Text = item.PostalCode;
                                }
                                if (!string.IsNullOrEmpty(item.Street))
                                {
                                    numbercontrol.streetbox.Text = item.Street;
                                }
                                numbercontrol.IsDefineLabel = item.IsComstomLabel;
                                this.AddPhoneNumber(ContactInfoType.Address, numbercontrol);
                            }
                        }

                        if (detailModel.URLList != null && detailModel.URLList.Count > 0)
                        {
                            foreach (var item in detailModel.URLList)
                            {
                                if (!string.IsNullOrEmpty(item.URL))
                                {
                                    NumbersControl numbercontrol = new NumbersControl(this, ContactInfoType.URL) 
                                    { Margin = new System.Windows.Thickness(0, 10, 0, 0), HorizontalAlignment = System.Windows.HorizontalAlignment.Left };
                                    numbercontrol.DicKey = item.Key;
                                    numbercontrol.numberBox.Text = item.URL;
                                    numbercontrol.typeBlock.Text = item.Type;
                                    numbercontrol.IsDefineLabel = item.IsComstomLabel;
                                    this.AddPhoneNumber(ContactInfoType.URL, numbercontrol);
                                }
                            }
                        }

                        if (detailModel.EmailList != null && detailModel.EmailList.Count > 0)
                        {
                            foreach (var item in detailModel.EmailList)
                            {
                                if (!string.IsNullOrEmpty(item.Email))
                                {
                                    NumbersControl numbercontrol = new NumbersControl(this, ContactInfoType.Email) 
                                    { Margin = new System.Windows.Thickness(0, 10, 0, 0), HorizontalAlignment = System.Windows.HorizontalAlignment.Left };
                                    numbercontrol.DicKey = item.Key;
                                    numbercontrol.numberBox.Text = item.Email;
                                    numbercontrol.typeBlock.Text = item.Type;
                                    numbercontrol.IsDefineLabel = item.IsComstomLabel;
                                    this.AddPhoneNumber(ContactInfoType.Email, numbercontrol);
                                }
                            }
                        }

                        if (detailModel.RelatedNameList != null && detailModel.RelatedNameList.Count > 0)
                        {
                            foreach (var item in detailModel.RelatedNameList)
                            {
                                if (!string.IsNullOrEmpty(item.Name))
                                {
                                    NumbersControl numbercontrol = new NumbersControl(this, ContactInfoType.Relation) 
                                    { Margin = new System.Windows.Thickness(0, 10, 0, 0), HorizontalAlignment = System.Windows.HorizontalAlignment.Left };
                                    numbercontrol.DicKey = item.Key;
                                    numbercontrol.numberBox.Text = item.Name;
                                    numbercontrol.typeBlock.Text = item.Type;
                                    numbercontrol.IsDefineLabel = item.IsComstomLabel;
                                    this.AddPhoneNumber(ContactInfoType.Relation, numbercontrol);
                                }
                            }
                        }

                        if (detailModel.DateList != null && detailModel.DateList.Count > 0)
                        {
                            foreach (var item in detailModel.DateList)
                            {
                                // Date rows are created only for items that have a date; the
                                // DicKey is set at the end of the line that creates the control.
                                if (item.Date != null)
                                {
                                    NumbersControl numbercontrol = new NumbersControl(this, ContactInfoType.Date) 
                                    { Margin = new System.Windows.Thickness(0, 10, 0, 0), HorizontalAlignment = System.Windows.HorizontalAlignment.Left }; numbercontrol.DicKey = item.Key;
                                    numbercontrol.datepicher.SelectedDate = item.Date;
                                    numbercontrol.typeBlock.Text = item.Type;
                                    numbercontrol.IsDefineLabel = item.IsComstomLabel;
                                    this.AddPhoneNumber(ContactInfoType.Date, numbercontrol);
                                }
                            }
                        }

                        if (detailModel.IMList != null && detailModel.IMList.Count > 0)
                        {
                            foreach (var item in detailModel.IMList)
                            {
                                if (!string.IsNullOrEmpty(item.User))
                                {
                                    NumbersControl numbercontrol = new NumbersControl(this, ContactInfoType.IM) 
                                    { Margin = new System.Windows.Thickness(0, 10, 0, 0), HorizontalAlignment = System.Windows.HorizontalAlignment.Left }; 
                                    numbercontrol.DicKey = item.Key;
                                    numbercontrol.numberBox.Text = item.User;
                                    numbercontrol.typeBlock.Text = item.Type;
                                    numbercontrol.IsDefineLabel = item.IsComstomLabel;

                                    // Maps the stored lowercase service id to its display name,
                                    // and an unrecognized id shows as AIM. On save the IM
                                    // AddSingleInfo overload strips spaces and hyphens and
                                    // lowercases, so "Google Talk" goes back to "googletalk" and
                                    // "Gadu-Gadu" to "gadugadu".
                                    if (!string.IsNullOrEmpty(item.Service))
                                    {
                                        if (item.Service == "aim")
                                        {
                                            numbercontrol.servicetypeBlock.Text = "AIM";
                                        }
                                        else if (item.Service == "yahoo")
                                        {
                                            numbercontrol.servicetypeBlock.Text = "Yahoo";
                                        }
                                        else if (item.Service == "skype")
                                        {
                                            numbercontrol.servicetypeBlock.Text = "Skype";
                                        }
                                        else if (item.Service == "msn")
                                        {
                                            numbercontrol.servicetypeBlock.Text = "MSN";
                                        }
                                        else if (item.Service == "qq")
                                        {
                                            numbercontrol.servicetypeBlock.Text = "QQ";
                                        }
                                        else if (item.Service == "icq")
                                        {
                                            numbercontrol.servicetypeBlock.Text = "ICQ";
                                        }
                                        else if (item.Service == "facebook")
                                        {
                                            numbercontrol.servicetypeBlock.Text = "Facebook";
                                        }
                                        else if (item.Service == "gadugadu")
                                        {
                                            numbercontrol.servicetypeBlock.Text = "Gadu-Gadu";
                                        }
                                        else if (item.Service == "jabber")
                                        {
                                            numbercontrol.servicetypeBlock.Text = "Jabber";
                                        }
                                        else if (item.Service == "googletalk")
                                        {
                                            numbercontrol.servicetypeBlock.Text = "Google Talk";
                                        }
                                        else
                                        {
                                            numbercontrol.servicetypeBlock.Text = "AIM";
                                        }
                                    }
                                    else
                                    {
                                        // A missing service also falls back to the AIM display
                                        // name.
                                        numbercontrol.servicetypeBlock.Text = "AIM";
                                    }
                                    this.AddPhoneNumber(ContactInfoType.IM, numbercontrol);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// New contacts start with one empty row each for phone, email, URL, street address and
        /// notes; birthday, dates, related names and IM rows come only from the add menu.
        /// </summary>
        private void InitInsertWindow()
        {
            this.AddPhoneNumber(ContactInfoType.PhoneNumber);
            this.AddPhoneNumber(ContactInfoType.Email);
            this.AddPhoneNumber(ContactInfoType.URL);
            this.AddPhoneNumber(ContactInfoType.Address);
            // Focus starts in the first-name box, one of the two name fields Button_Click
            // requires.
            this.AddPhoneNumber(ContactInfoType.Notes);
            this.firstnamebox.Focus();
        }

        /// <summary>
        /// Creates an empty row of the given type and places it in that type's panel; birthday and
        /// notes share otherStack, and a type with no case is created but never shown.
        /// </summary>
        private void AddPhoneNumber(ContactInfoType type)
        {
            NumbersControl numbercontrol = new NumbersControl(this, type) 
            { Margin = new System.Windows.Thickness(0, 10, 0, 0), HorizontalAlignment = System.Windows.HorizontalAlignment.Right };
            switch (type)
            {
                case ContactInfoType.Birthday:
                    this.otherStack.Children.Add(numbercontrol);
                    break;
                case ContactInfoType.Date:
                    this.dateStack.Children.Add(numbercontrol);
                    break;

                case ContactInfoType.Relation:
                    this.relationStack.Children.Add(numbercontrol);
                    break;

                case ContactInfoType.Email:
                    this.emailStack.Children.Add(numbercontrol);
                    break;
                case ContactInfoType.URL:
                    this.urlStack.Children.Add(numbercontrol);
                    break;
                case ContactInfoType.PhoneNumber:
                    this.phoneNumberStack.Children.Add(numbercontrol);
                    break;
                case ContactInfoType.IM:
                    this.imStack.Children.Add(numbercontrol);
                    break;
                case ContactInfoType.Address:
                    this.streetStack.Children.Add(numbercontrol);
                    break;
                case ContactInfoType.Notes:
                    this.otherStack.Children.Add(numbercontrol);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Same routing as the one-argument overload, for rows InitModifyWindow has already filled.
        /// AddNameInfor and AddAllInfo read the panels back by category, so a row placed in another
        /// panel would be saved under that panel's category or not at all.
        /// </summary>
        private void AddPhoneNumber(ContactInfoType type, NumbersControl control)
        {
            switch (type)
            {
                case ContactInfoType.Birthday:
                    this.otherStack.Children.Add(control);
                    break;
                case ContactInfoType.Date:
                    this.dateStack.Children.Add(control);
                    break;

                case ContactInfoType.Relation:
                    this.relationStack.Children.Add(control);
                    break;

                case ContactInfoType.Email:
                    this.emailStack.Children.Add(control);
                    break;
                case ContactInfoType.URL:
                    this.urlStack.Children.Add(control);
                    break;
                case ContactInfoType.PhoneNumber:
                    this.phoneNumberStack.Children.Add(control);
                    break;
                case ContactInfoType.IM:
                    this.imStack.Children.Add(control);
                    break;
                case ContactInfoType.Address:
                    this.streetStack.Children.Add(control);
                    break;
                case ContactInfoType.Notes:
                    this.otherStack.Children.Add(control);
                    break;
                default:
                    break;
            }
        }

        #region 增加联系人
        /// <summary>
        /// 添加电话号码
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Dispatches on the exact header text, so an item whose header matches none of these
            // strings adds nothing; the birthday and notes items built in ImageButton_Click use
            // matching headers.
            System.Windows.Controls.MenuItem mi = sender as System.Windows.Controls.MenuItem;
            if (mi.Header.ToString() == "Add Phone")
            {
                AddPhoneNumber(ContactInfoType.PhoneNumber);
            }
            else if (mi.Header.ToString() == "Add URL")
            {
                AddPhoneNumber(ContactInfoType.URL);
            }
            else if (mi.Header.ToString() == "Add Email")
            {
                AddPhoneNumber(ContactInfoType.Email);
            }
            else if (mi.Header.ToString() == "Add Date")
            {
                AddPhoneNumber(ContactInfoType.Date);
            }
            else if (mi.Header.ToString() == "Add Related Name")
            {
                AddPhoneNumber(ContactInfoType.Relation);
            }
            else if (mi.Header.ToString() == "Add Instant Message")
            {
                AddPhoneNumber(ContactInfoType.IM);
            }
            else if (mi.Header.ToString() == "Add Street Address")
            {
                AddPhoneNumber(ContactInfoType.Address);
            }
            else if (mi.Header.ToString() == "Add Notes")
            {
                AddPhoneNumber(ContactInfoType.Notes);
            }
            else if (mi.Header.ToString() == "Add Birthday")
            {
                AddPhoneNumber(ContactInfoType.Birthday);
            }
        }

        /// <summary>
        /// Save handler: checks the name, builds the payload for the current mode, closes the
        /// window and raises the view model's event; with a null contactVM it does nothing.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // At least one of first or last name must have text; with a name present AddNameInfor
            // always produces the contact block, so the payload is not empty on this path.
            if (!string.IsNullOrEmpty(this.firstnamebox.Text) || !string.IsNullOrEmpty(this.lastnamebox.Text))
            {
                if (this.contactVM != null)
                {
                    if (!isModifyWindow)
                    {
                        //insert
                        try
                        {
                            // If building the payload throws, the error is logged and the window
                            // still closes and raises the event; the builder sets NeedAddedDic to
                            // null first and assigns it only at its end, so the view model then
                            // sees null.
                            SetAddModelDic();
                        }
                        catch (Exception ex)
                        {
                            LogMessager.WriteDebug(string.Format("Set contact add info error!---StackTrace:{0}---Message:{1}",
                                ex.StackTrace, ex.Message));
                        }
                        this.Close();
                        // Raised only after NeedAddedDic has been set or cleared for this save.
                        this.contactVM.TriggerInsertEvent();
                    }
                    else
                    {
                        try
                        {
                            SetModifyModelDic();
                        }
                        catch (Exception ex)
                        {
                            LogMessager.WriteDebug(string.Format("Set contact modify info error!---StackTrace:{0}---Message:{1}",
                                ex.StackTrace, ex.Message));
                        }
                        this.Close();
                        // Modify follows the same order: payload first, then closing, then the
                        // modify event.
                        this.contactVM.TriggerModifyEvent();
                    }
                }
            }
            else
            {
                CommonTool.PopNoticeWindow("The name can't be empty.");
            }
        }

        /// <summary>
        /// 设置新增元素
        /// </summary>
        private void SetAddModelDic()
        {
            // Clears any earlier payload first, so a failed or empty build leaves NeedAddedDic
            // null. The result has one outer key, singlePerIndex, mapping to the contact's
            // dictionary, for example { "100": { name block, phone block, ... } } for a new
            // contact.
            this.contactVM.NeedAddedDic = null;
            this.numberIndex = 0;
            Dictionary<string, object> dics = new Dictionary<string, object>();
            Dictionary<string, object> personaldic = new Dictionary<string, object>();
            this.AddAllInfro(personaldic);

            // Counts entries whose value is not null; the contact is handed over only when
            // something was collected.
            if (personaldic.Count(c => (c.Value is object)) > 0)
            {
                dics.Add(singlePerIndex, personaldic);
                contactVM.NeedAddedDic = dics;
            }
        }

        //修改联系人
        /// <summary>
        /// 设置修改元素
        /// </summary>
        private void SetModifyModelDic()
        {
            // Builds the same shape as the insert payload but keyed by the edited contact's Key;
            // without a detail model nothing is produced and NeedAddedDic stays null.
            contactVM.NeedAddedDic = null;
            this.numberIndex = 0;

            if (this.contactDetailVM != null)
            {
                Dictionary<string, object> dics = new Dictionary<string, object>();
                Dictionary<string, object> personaldic = new Dictionary<string, object>();
               

                this.AddAllInfro(personaldic);

                if (personaldic.Count(c => (c.Value is object)) > 0)
                {
                    dics.Add(contactDetailVM.Key, personaldic);
                    this.contactVM.NeedAddedDic = dics;
                }
            }
        }

        private void AddRelative(Dictionary<string, object> personaldic)
        {
            if (this.isModifyWindow && this.contactDetailVM != null && this.contactDetailVM.OriginalDic != null)
            {
                if (this.contactDetailVM.OriginalDic.ContainsKey(this.contactDetailVM.Key))
                {
                    Dictionary<string, object> infopersondic = new Dictionary<string, object>();
                    Dictionary<string, object> tempinfodic = this.contactDetailVM.OriginalDic[this.contactDetailVM.Key] as Dictionary<string, object>;

                    if (tempinfodic != null)
                    {
                        if (tempinfodic.ContainsKey("com.apple.contacts.Related Name"))
                        {
                            Dictionary<string, object> nameDic = tempinfodic["com.apple.contacts.Related Name"] as Dictionary<string, object>;

                            if (nameDic != null && nameDic.Count > 0)
                            {
                                foreach (var item in nameDic)
                                {
                                    Dictionary<string, object> itemDic = item.Value as Dictionary<string, object>;

                                    foreach (var item2 in itemDic)
                                    { 
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills the contact dictionary in a fixed order: the name block first, then one
        /// sub-dictionary per category that has at least one usable row. Birthday and notes are not
        /// passed to AddAllInfo because AddNameInfor stores them inside the name block.
        /// </summary>
        private void AddAllInfro(Dictionary<string, object> personaldic)
        {
            AddNameInfor(personaldic);
            AddAllInfo(personaldic, ContactInfoType.PhoneNumber);
            AddAllInfo(personaldic, ContactInfoType.URL);
            AddAllInfo(personaldic, ContactInfoType.Email);
            AddAllInfo(personaldic, ContactInfoType.IM);
            AddAllInfo(personaldic, ContactInfoType.Relation);
            AddAllInfo(personaldic, ContactInfoType.Date);
            AddAllInfo(personaldic, ContactInfoType.Address);
        }

        /// <summary>
        /// Collects the contact's own fields into one block: first name, last name, company, and
        /// image bytes from the border's Tag, each added only when present, plus the note text and
        /// birthday from otherStack.
        /// </summary>
        private void AddNameInfor(Dictionary<string, object> personaldic)
        {
            Dictionary<string, object> infopersondic = new Dictionary<string, object>();
            if (!string.IsNullOrEmpty(this.firstnamebox.Text))
            {
                infopersondic.Add("first name", this.firstnamebox.Text);
            }
            if (!string.IsNullOrEmpty(this.lastnamebox.Text))
            {
                infopersondic.Add("last name", this.lastnamebox.Text);
            }
            if (!string.IsNullOrEmpty(this.companybox.Text))
            {
                infopersondic.Add("company name", this.companybox.Text);
            }
            if (this.imageBord.Tag != null)
            {
                byte[] imagedata = this.imageBord.Tag as byte[];
                if (imagedata != null && imagedata.Count() > 0)
                {
                    infopersondic.Add("image", imagedata);
                }
            }

            //esle，比如生日，Memo
            if (this.otherStack.Children != null && this.otherStack.Children.Count > 0)
            {
                // Only Notes and Birthday rows are read here. A Notes row counts when it has both
                // a Type and text, and a Birthday row when it has a Type and a date. The row's
                // Type becomes the dictionary key, so each Type may occur only once in this block.
                foreach (var item in this.otherStack.Children)
                {
                    NumbersControl numbercontrol = item as NumbersControl;
                    if (numbercontrol != null)
                    {
                        if (numbercontrol.contactInfoType == ContactInfoType.Notes)
                        {
                            if (!string.IsNullOrEmpty(numbercontrol.Type))
                            {
                                if (!string.IsNullOrEmpty(numbercontrol.OtherValue))
                                {
                                    infopersondic.Add(numbercontrol.Type, numbercontrol.OtherValue);
                                }
                            }
                        }
                        else if (numbercontrol.contactInfoType == ContactInfoType.Birthday)
                        {
                            if (!string.IsNullOrEmpty(numbercontrol.Type))
                            {
                                if(numbercontrol.BirthdayValue != null)
                                    infopersondic.Add(numbercontrol.Type, numbercontrol.BirthdayValue);
                            }
                        }

                    }
                }
            }


            // The two marker entries are added only when at least one real field was found, so a
            // block never consists of markers alone; the block is stored under the contact entity
            // name.
            if (infopersondic.Count(c => (c.Value is object)) > 0)
            {
                infopersondic.Add("display as company", "person");
                infopersondic.Add("com.apple.syncservices.RecordEntityName", "com.apple.contacts.Contact");
                personaldic.Add("com.apple.contacts.Contact", infopersondic);
            }
        }

        /// <summary>
        /// Reads every row of one category's panel and, when at least one row qualifies, stores the
        /// records under that category's entity name. Resetting numberIndex here makes generated
        /// keys restart at "0" for each category.
        /// </summary>
        private void AddAllInfo(Dictionary<string, object> personaldic, ContactInfoType infotype)
        {
            this.numberIndex = 0;
            Dictionary<string, object> infopersondic = new Dictionary<string, object>();
            StackPanel targetstack = null;
            string strentityname = "";

            // A type with no case here, such as Notes or Birthday, leaves the panel null and the
            // entity name empty, so nothing is added.
            switch (infotype)
            {
                case ContactInfoType.PhoneNumber:
                    targetstack = this.phoneNumberStack;
                    strentityname = "com.apple.contacts.Phone Number";
                    break;
                case ContactInfoType.URL:
                    targetstack = this.urlStack;
                    strentityname = "com.apple.contacts.URL";
                    break;
                case ContactInfoType.Email:
                    targetstack = this.emailStack;
                    strentityname = "com.apple.contacts.Email Address";
                    break;
                case ContactInfoType.Date:
                    targetstack = this.dateStack;
                    strentityname = "com.apple.contacts.Date";
                    break;
                case ContactInfoType.Relation:
                    targetstack = this.relationStack;
                    strentityname = "com.apple.contacts.Related Name";
                    break;
                case ContactInfoType.IM:
                    targetstack = this.imStack;
                    strentityname = "com.apple.contacts.IM";
                    break;
                case ContactInfoType.Address:
                    targetstack = this.streetStack;
                    strentityname = "com.apple.contacts.Street Address";
                    break;
                default:
                    break;
            }

            if (targetstack != null && targetstack.Children != null && targetstack.Children.Count > 0)
            {
                // An address row qualifies when it has a Type and at least one of country, postal
                // code, city, street or province; the address overload reads the fields from the
                // control itself.
                if (infotype == ContactInfoType.Address)
                {//地址
                    foreach (var item in targetstack.Children)
                    {
                        NumbersControl numbercontrol = item as NumbersControl;
                        if (numbercontrol != null && !string.IsNullOrEmpty(numbercontrol.Type))
                        {
                            if (!string.IsNullOrEmpty(numbercontrol.Country) || !string.IsNullOrEmpty(numbercontrol.PostalCode) || !string.IsNullOrEmpty(numbercontrol.City) ||
                            !string.IsNullOrEmpty(numbercontrol.Street) || !string.IsNullOrEmpty(numbercontrol.Province))
                            {
                                AddSingleInfo(infopersondic, numbercontrol);
                            }
                        }
                    }
                }
                else if (infotype == ContactInfoType.IM)
                {//即时通讯
                    foreach (var item in targetstack.Children)
                    {
                        NumbersControl numbercontrol = item as NumbersControl;
                        // An IM row needs its Type, user value and service all non-empty.
                        if (numbercontrol != null && !string.IsNullOrEmpty(numbercontrol.Type) && !string.IsNullOrEmpty(numbercontrol.Value)
                            && !string.IsNullOrEmpty(numbercontrol.Service))
                        {
                            AddSingleInfo(infopersondic, numbercontrol.Value, numbercontrol.Type, numbercontrol.Service, numbercontrol.IsDefineLabel, numbercontrol.DicKey);
                        }
                    }
                }
                else if (infotype == ContactInfoType.Date)
                {
                    foreach (var item in targetstack.Children)
                    {
                        NumbersControl numbercontrol = item as NumbersControl;
                        if (numbercontrol != null && !string.IsNullOrEmpty(numbercontrol.Type))
                        { 
                            // A date row needs a Type and a selected date; the nullable date is
                            // passed on unchanged.
                            if (numbercontrol.DateTimeValue != null )
                            {
                                AddSingleInfo(infopersondic, numbercontrol.DateTimeValue, numbercontrol.Type, numbercontrol.IsDefineLabel, numbercontrol.DicKey);
                            }
                        }
                    }
                }
                else
                {
                    foreach (var item in targetstack.Children)
                    {
                        NumbersControl numbercontrol = item as NumbersControl;
                        // The remaining categories are phone, URL, email and related name; each
                        // row needs a Type and a Value.
                        if (numbercontrol != null && !string.IsNullOrEmpty(numbercontrol.Type) && !string.IsNullOrEmpty(numbercontrol.Value))
                        {
                            // The "other fax" phone type is stored under a fixed label string
                            // instead of its display text; every other type passes through as
                            // shown.
                            if (infotype == ContactInfoType.PhoneNumber && numbercontrol.Type == "other fax")
                            {
                                AddSingleInfo(infopersondic, numbercontrol.Value, "_$!<OtherFAX>!$_", numbercontrol.IsDefineLabel, infotype, numbercontrol.DicKey);
                            }
                            else
                            {
                                AddSingleInfo(infopersondic, numbercontrol.Value, numbercontrol.Type, numbercontrol.IsDefineLabel, infotype, numbercontrol.DicKey);
                            }
                        }
                    }
                }

            }

            // Categories with no qualifying rows are left out of the contact dictionary entirely.
            if (infopersondic.Count > 0 && !string.IsNullOrEmpty(strentityname))
            {
                personaldic.Add(strentityname, infopersondic);
            }
        }

        /// <summary>
        /// Builds one street-address record. A custom label becomes type "other" plus a "label"
        /// entry holding the user's text, while a built-in type goes straight into "type"; each
        /// address field is added only when it has text.
        /// </summary>
        private void AddSingleInfo(Dictionary<string, object> dic, NumbersControl numbercontrol)
        {
            Dictionary<string, object> infopersondic = new Dictionary<string, object>();
            if (numbercontrol.IsDefineLabel)
            {
                infopersondic.Add("type", "other");
                infopersondic.Add("label", numbercontrol.Type);
            }
            else
            {
                infopersondic.Add("type", numbercontrol.Type);
            }

            if (!string.IsNullOrEmpty(numbercontrol.Province))
            {
                infopersondic.Add("state", numbercontrol.Province);
            }

            if (!string.IsNullOrEmpty(numbercontrol.Country))
            {
                infopersondic.Add("country", numbercontrol.Country);
            }

            if (!string.IsNullOrEmpty(numbercontrol.PostalCode))
            {
                infopersondic.Add("postal code", numbercontrol.PostalCode);
            }

            if (!string.IsNullOrEmpty(numbercontrol.Street))
            {
                infopersondic.Add("street", numbercontrol.Street);
            }

            if (!string.IsNullOrEmpty(numbercontrol.City))
            {
                infopersondic.Add("city", numbercontrol.City);
            }

            // Every child record lists the owning contact's key, singlePerIndex, which in modify
            // mode is the existing contact's Key.
            infopersondic.Add("contact", new List<object> { singlePerIndex });
            infopersondic.Add("com.apple.syncservices.RecordEntityName", "com.apple.contacts.Street Address");

            // Rows loaded from an existing contact keep their original key; new rows take the next
            // numberIndex value. Example in modify mode: a loaded address with key "k" stays "k",
            // and a newly added address becomes "0".
            if (!string.IsNullOrEmpty(numbercontrol.DicKey))
            {
                dic.Add(numbercontrol.DicKey, infopersondic);
            }
            else if (numbercontrol != null)
            {
                dic.Add(numberIndex.ToString(), infopersondic);
                this.numberIndex++;
            }
        }

        /// <summary>
        /// Builds one IM record with user, normalized service, type or custom label, owning contact
        /// and entity name.
        /// </summary>
        private void AddSingleInfo(Dictionary<string, object> dic, string value, string type, string service, bool special, string dicKey)
        {
            Dictionary<string, object> infopersondic = new Dictionary<string, object>();

            // Turns the display name back into the stored id: spaces and hyphens removed, then
            // lowercased, so "Gadu-Gadu" becomes "gadugadu" and "AIM" becomes "aim".
            if (service.Contains(" "))
            {
                service = service.Replace(" ", "");
            }

            if (service.Contains("-"))
            {
                service = service.Replace("-", "");
            }
            service = service.ToLower();

            infopersondic.Add("user", value);
            infopersondic.Add("service", service);

            if (special)
            {
                infopersondic.Add("type", "other");
                infopersondic.Add("label", type);
            }
            else
            {
                infopersondic.Add("type", type);
            }

            infopersondic.Add("contact", new List<object> { singlePerIndex });
            infopersondic.Add("com.apple.syncservices.RecordEntityName", "com.apple.contacts.IM");

            // Same keying rule as the address record: the existing DicKey if there is one,
            // otherwise the next generated index.
            if (!string.IsNullOrEmpty(dicKey))
            {
                dic.Add(dicKey, infopersondic);
            }
            else
            {
                dic.Add(numberIndex.ToString(), infopersondic);
                this.numberIndex++;
            }
        }

        /// <summary>
        /// Builds one date record; the "value" entry holds the nullable DateTime boxed as an
        /// object, and type and label follow the same custom-label rule as the other records.
        /// </summary>
        private void AddSingleInfo(Dictionary<string, object> dic, DateTime? value, string type, bool special, string dicKey)
        {
            Dictionary<string, object> infopersondic = new Dictionary<string, object>();
            infopersondic.Add("value", value);

            if (special)
            {
                infopersondic.Add("type", "other");
                infopersondic.Add("label", type);
            }
            else
            {
                infopersondic.Add("type", type);
            }

            infopersondic.Add("contact", new List<object> { singlePerIndex });
            infopersondic.Add("com.apple.syncservices.RecordEntityName", "com.apple.contacts.Date");

            if (!string.IsNullOrEmpty(dicKey))
            {
                dic.Add(dicKey, infopersondic);
            }
            else
            {
                dic.Add(numberIndex.ToString(), infopersondic);
                this.numberIndex++;
            }
        }

        /// <summary>
        /// Shared builder for phone, URL, email and related-name records, the only categories
        /// AddAllInfo sends here; the entity name is chosen from infotype.
        /// </summary>
        private void AddSingleInfo(Dictionary<string, object> dic, string value, string type, bool special, ContactInfoType infotype, string dicKey)
        {
            Dictionary<string, object> infopersondic = new Dictionary<string, object>();
            infopersondic.Add("value", value);

            if (special)
            {
                infopersondic.Add("type", "other");
                infopersondic.Add("label", type);
            }
            else
            {
                infopersondic.Add("type", type);
            }

            infopersondic.Add("contact", new List<object> { singlePerIndex });

            // Any other infotype would leave the record without an entity-name entry; AddAllInfo
            // passes none.
            switch (infotype)
            {
                case ContactInfoType.PhoneNumber:
                    infopersondic.Add("com.apple.syncservices.RecordEntityName", "com.apple.contacts.Phone Number");
                    break;
                case ContactInfoType.URL:
                    infopersondic.Add("com.apple.syncservices.RecordEntityName", "com.apple.contacts.URL");
                    break;
                case ContactInfoType.Email:
                    infopersondic.Add("com.apple.syncservices.RecordEntityName", "com.apple.contacts.Email Address");
                    break;
                case ContactInfoType.Relation:
                    infopersondic.Add("com.apple.syncservices.RecordEntityName", "com.apple.contacts.Related Name");
                    break;
            }

            // Generated keys count per category, because AddAllInfo reset numberIndex before this
            // category began.
            if (!string.IsNullOrEmpty(dicKey))
            {
                dic.Add(dicKey, infopersondic);
            }
            else
            {
                dic.Add(numberIndex.ToString(), infopersondic);
                this.numberIndex++;
            }
        }
        #endregion

        /// <summary>
        /// Opens the add menu under the button after adjusting it so Birthday and Notes are offered
        /// only while otherStack holds no row of that type; the other menu items are left as they
        /// are.
        /// </summary>
        private void ImageButton_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;

            MenuItem backdaymenu = null;
            MenuItem noteMenu = null;
            // Finds the current birthday and notes items by a case-insensitive match on "birth"
            // and "note" in their headers; if several match, the last one found is kept.
            if (btn.ContextMenu.Items != null && btn.ContextMenu.Items.Count > 0)
            {
                foreach (var item in btn.ContextMenu.Items)
                {
                    if (item is MenuItem)
                    {
                        MenuItem menuitem = item as MenuItem;

                        if (menuitem.Header.ToString().ToLower().Contains("note"))
                        {
                            noteMenu = menuitem;
                        }
                        else if (menuitem.Header.ToString().ToLower().Contains("birth"))
                        {
                            backdaymenu = menuitem;
                        }
                    }
                }
            }

            // With a birthday row present its menu item is removed; without one, a new "Add
            // Birthday" item wired to MenuItem_Click is appended if missing. The notes item
            // follows the same rule below.
            if (this.CheckOtherContactInfoExit(ContactInfoType.Birthday))
            {
                if (backdaymenu != null)
                {
                    btn.ContextMenu.Items.Remove(backdaymenu);
                }
            }
            else
            {
                if (backdaymenu == null)
                {
                    MenuItem mi = new MenuItem();
                    mi.Header = "Add Birthday";
                    mi.Click += new RoutedEventHandler(MenuItem_Click);
                    btn.ContextMenu.Items.Add(mi);
                }
            }

            if (this.CheckOtherContactInfoExit(ContactInfoType.Notes))
            {
                if (noteMenu != null)
                {
                    btn.ContextMenu.Items.Remove(noteMenu);
                }
            }
            else
            {
                if (noteMenu == null)
                {
                    MenuItem mi = new MenuItem();
                    mi.Header = "Add Notes";
                    mi.Click += new RoutedEventHandler(MenuItem_Click);
                    btn.ContextMenu.Items.Add(mi);
                }
            }

            // The menu is positioned under the button and opened in code, so it appears on a
            // normal left click.
            btn.ContextMenu.PlacementTarget = btn;
            btn.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            btn.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Returns true as soon as otherStack holds a NumbersControl of the given type, and false
        /// when the panel is empty or has none of that type.
        /// </summary>
        private bool CheckOtherContactInfoExit(ContactInfoType type)
        {
            if (this.otherStack.Children != null && this.otherStack.Children.Count > 0)
            {
                foreach (var item in this.otherStack.Children)
                {
                    if (item is NumbersControl)
                    {
                        NumbersControl nc = item as NumbersControl;

                        if (nc.contactInfoType == type)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }
    }
}
