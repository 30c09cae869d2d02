/*
 * Provides one editable row of a contact form, whose value editor and label menu depend on a
 * ContactInfoType. The constructors store the owning ContactModifyWindow, show the editors for
 * that type, fill the label menu and style the value box. The owner's phoneNumberLabels list holds
 * custom labels and is shared by every row of that window, so a label typed in one row appears in
 * the others the next time their menu opens. Menu clicks, the custom-label and custom-service
 * boxes, and InitType all write typeBlock, servicetypeBlock and isDefineLabel, and the read-only
 * properties return the current editor contents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using PhoneBrowseUI.Model;

namespace PhoneBrowseUI.View.Windows.MessageModifyWindow.ToolControls
{
    /// <summary>
    /// NumbersControl.xaml 的交互逻辑
    /// </summary>
    public partial class NumbersControl
    {
        #region Fields
        /// <summary>
        /// The field kind chosen at construction, which decided the visible editors and the menu
        /// contents.
        /// </summary>
        public ContactInfoType contactInfoType;
        /// <summary>
        /// Owning window whose phoneNumberLabels list is read when the label menu is built and is
        /// appended to whenever a custom label is added.
        /// </summary>
        private ContactModifyWindow modifywindow;
        /// <summary>
        /// True when the current label or service is a custom entry and false when it is a built-in
        /// one; label and service choices both write this one flag, so the latest choice decides
        /// it.
        /// </summary>
        private bool isDefineLabel;
        /// <summary>
        /// Empty unless the three-argument constructor supplied a key.
        /// </summary>
        public string DicKey = "";
        #endregion

        #region Properties

        /// <summary>
        /// Street, City, Province, PostalCode and Country read the address boxes, which
        /// InitMenuItem shows only for ContactInfoType.Address.
        /// </summary>
        public string Street
        {
            get { return streetbox.Text; }
        }

        public string City
        {
            get { return citybox.Text; }
        }

        public string Province
        {
            get { return provincebox.Text; }
        }

        public string PostalCode
        {
            get { return postalcodebox.Text; }
        }

        public string Country
        {
            get { return countrybox.Text; }
        }

        /// <summary>
        /// Null until a date is picked; the picker is shown only for ContactInfoType.Date.
        /// </summary>
        public DateTime? DateTimeValue
        {
            get { return datepicher.SelectedDate; }
        }

        /// <summary>
        /// Null until a date is picked; the picker is shown only for ContactInfoType.Birthday.
        /// </summary>
        public DateTime? BirthdayValue
        {
            get { return birthdayPicher.SelectedDate; }
        }

        public string OtherValue
        {
            get { return othervaluebox.Text; }
        }

        /// <summary>
        /// The current label text, which is a built-in name, a custom name or the fixed "notes" or
        /// "birthday".
        /// </summary>
        public string Type
        {
            get { return typeBlock.Text; }
        }

        public string Value
        {
            get { return numberBox.Text; }
        }

        /// <summary>
        /// The chosen instant-messaging service; the service editor is shown only for
        /// ContactInfoType.IM.
        /// </summary>
        public string Service
        {
            get { return servicetypeBlock.Text; }
        }

        /// <summary>
        /// Exposes isDefineLabel; setting it from outside doesn't change any menu item's Tag.
        /// </summary>
        public bool IsDefineLabel
        {
            get { return isDefineLabel; }
            set { isDefineLabel = value; }
        }

        #endregion

        #region 构造函数

        /// <summary>
        /// InitializeComponent must run first because the later steps use named XAML elements, and
        /// modifywindow must be assigned before InitMenuItem because that method reads its label
        /// list.
        /// </summary>
        public NumbersControl(ContactModifyWindow modifywindow, ContactInfoType type)
        {
            InitializeComponent();
            this.modifywindow = modifywindow;
            contactInfoType = type;
            InitMenuItem(type);
            SetValueBoxStyle(type);
        }

        /// <summary>
        /// Same as the two-argument constructor, except that DicKey is set to the given key.
        /// </summary>
        public NumbersControl(ContactModifyWindow modifywindow, ContactInfoType type, string key)
        {
            InitializeComponent();
            this.modifywindow = modifywindow;
            DicKey = key;
            contactInfoType = type;
            InitMenuItem(type);
            SetValueBoxStyle(type);
        }

        #endregion
        
        #region 基础设置函数
        //初始化类型菜单项
        private void InitMenuItem(ContactInfoType type)
        {
            // For each type, the first built-in label added is also written to typeBlock as the
            // default. Labels added with false are built-in (Tag "False"); types with no case keep
            // the XAML layout and get only the shared custom labels.
            switch (type)
            {
               case ContactInfoType.Date://日期类型
                    valuenumberborder.Visibility = Visibility.Collapsed;
                    datepicher.Visibility = Visibility.Visible;
                    AddMenuItem("anniversary", false);
                    typeBlock.Text = "anniversary";
                    AddMenuItem("other", false);
                    break;
               case ContactInfoType.Email://邮箱
                    AddMenuItem("home", false);
                    typeBlock.Text = "home";
                    AddMenuItem("work", false);
                    AddMenuItem("other", false);
                    break;
               case ContactInfoType.Relation://关系
                    AddMenuItem("mother", false);
                    typeBlock.Text = "mother";
                    AddMenuItem("father", false);
                    AddMenuItem("parent", false);
                    AddMenuItem("brother", false);
                    AddMenuItem("sister", false);
                    AddMenuItem("child", false);
                    AddMenuItem("friend", false);
                    AddMenuItem("spouse", false);
                    AddMenuItem("partner", false);
                    AddMenuItem("assistant", false);
                    AddMenuItem("manager", false);
                    AddMenuItem("other",false);
                    break;
               case ContactInfoType.PhoneNumber://电话
                    AddMenuItem("mobile", false);
                    typeBlock.Text = "mobile";
                    // The one-argument overload puts this item among the built-in entries, but its
                    // Tag is "True", so choosing it sets isDefineLabel to true.
                    AddMenuItem("iPhone");
                    AddMenuItem("home", false);
                    AddMenuItem("work", false);
                    AddMenuItem("main", false);
                    AddMenuItem("other", false);
                    AddMenuItem("pager", false);
                    AddMenuItem("home fax", false);
                    AddMenuItem("work fax", false);
                    AddMenuItem("other fax");
                    break;
               case ContactInfoType.URL:
                    AddMenuItem("home page",false);
                    typeBlock.Text = "home page";
                    AddMenuItem("home",false);
                    AddMenuItem("work",false);
                    AddMenuItem("other",false);
                    break;
               case ContactInfoType.IM://即时聊天
                    serviceLabelView.Visibility = Visibility.Visible;
                    AddMenuItem("home", false);
                    typeBlock.Text = "home";
                    AddMenuItem("work", false);
                    AddMenuItem("other", false);
                    AddServiceItem("AIM");
                    servicetypeBlock.Text = "AIM";
                    AddServiceItem("Google Talk");
                    AddServiceItem("Yahoo");
                    AddServiceItem("MSN");
                    AddServiceItem("ICQ");
                    AddServiceItem("Jabber");
                    AddServiceItem("Skype");
                    AddServiceItem("QQ");
                    AddServiceItem("Facebook");
                    AddServiceItem("Gadu-Gadu");
                    break;
               case ContactInfoType.Address://地址
                    streetvalueView.Visibility = Visibility.Visible;
                    numbervalueView.Visibility = Visibility.Collapsed;
                    AddMenuItem("home", false);
                    typeBlock.Text = "home";
                    AddMenuItem("work", false);
                    AddMenuItem("other", false);
                    break;
               // Notes and Birthday hide the label menu and fix typeBlock, so for them Type is
               // always "notes" or "birthday".
               case ContactInfoType.Notes:
                    commonLabelView.Visibility = Visibility.Collapsed;
                    numbervalueView.Visibility = Visibility.Collapsed;
                    otherlabel.Visibility = Visibility.Visible;
                    otherValueBox.Visibility = Visibility.Visible;
                    otherValueGrid.Visibility = Visibility.Visible;
                    otherblock.Text = "Notes";
                    typeBlock.Text = "notes";
                    break;
              case ContactInfoType.Birthday:
                    commonLabelView.Visibility = Visibility.Collapsed;
                    numbervalueView.Visibility = Visibility.Collapsed;
                    otherlabel.Visibility = Visibility.Visible;
                    birthdayPicher.Visibility = Visibility.Visible;
                    otherValueGrid.Visibility = Visibility.Visible;
                    otherblock.Text = "Birthday";
                    typeBlock.Text = "birthday";
                    break;
            }

            // Custom labels are added for every type. AddMenuItem finds each one already in the
            // list and doesn't add it again, so the list is not changed while it is being
            // enumerated.
            if (modifywindow != null && modifywindow.phoneNumberLabels != null && modifywindow.phoneNumberLabels.Count() > 0)
            { //得到电话号码的所有标记，将其加入菜单
                foreach (var phonelabel in modifywindow.phoneNumberLabels)
                {
                    AddMenuItem(phonelabel,true);
                }
            }
        }
        //根据类型设置数值框的样式
        private void SetValueBoxStyle(ContactInfoType type)
        {
            // FindResource throws when the key is not in scope, so each named style must exist in
            // the control's resources; types not listed keep the XAML style.
            switch (type)
            {
                case ContactInfoType.PhoneNumber:
                    numberBox.Style = (Style)FindResource("phoneStyle");
                    break;
                case ContactInfoType.URL:
                    numberBox.Style = (Style)FindResource("urlStyle");
                    break;
                case ContactInfoType.Relation:
                    numberBox.Style = (Style)FindResource("relationStyle");
                    break;
                case ContactInfoType.Email:
                    numberBox.Style = (Style)FindResource("emailStyle");
                    break;
                case ContactInfoType.IM:
                    numberBox.Style = (Style)FindResource("imStyle");
                    break;
            }
        }
        //手动初始化Type
        public void InitType(string typename)
        {
            // A typename that matches no menu item header is ignored, and typeBlock keeps the
            // default set by InitMenuItem. isDefineLabel is never changed here.
            if (labelBorder.ContextMenu.HasItems)
            { //Contextmenu已经有选项，则其适用，先获得该类型的数据
                bool finded = false;
                foreach (object obj in labelBorder.ContextMenu.Items)
                {
                    if (obj is MenuItem)
                    {
                        MenuItem mitem = obj as MenuItem;
                        if (typename == mitem.Header.ToString()) {
                            finded = true;
                            break;
                        }
                    }
                }

                if (finded)
                {//已有标记存在
                    typeBlock.Text = typename;
                }
            }
        }
        #endregion

        #region 事件和菜单函数
        //添加菜单项
        private void AddMenuItem(string type,bool defineLabel)
        {　　//defineLabel表明是否是新定义的标志，用以标记类型
            // The Tag stores bool.ToString(), i.e. "True" or "False", which MenuItem_Click,
            // ItemExist and Tex_LostFocus compare as strings.
            MenuItem m = new MenuItem()
            {
                Header = type,
                Tag = defineLabel.ToString()
            };
            m.Click += MenuItem_Click;
            if (defineLabel)
            {
                // Needs a non-null modifywindow and list. The Contains check keeps the shared list
                // free of duplicates when the same label is added again in this or another row.
                if (!modifywindow.phoneNumberLabels.Contains(type))
                    modifywindow.phoneNumberLabels.Add(type);
                //自定义标记插入到最后一个菜单项之前
                int count = labelBorder.ContextMenu.Items.Count;
                // Custom labels go in just before the final menu item, so they follow the
                // separator in the order they were added.
                labelBorder.ContextMenu.Items.Insert(count - 1, m);
                return;
            }
            //插入到分隔符之前
            int index = labelBorder.ContextMenu.Items.IndexOf(separatorItem);  //index 表现在第几个菜单项上
            // Built-in labels go just before the separator, so repeated calls keep them in call
            // order above it. If separatorItem is not in the menu, IndexOf returns -1 and Insert
            // throws.
            labelBorder.ContextMenu.Items.Insert(index, m);         
        }
        //添加菜单项,标签items需要手动增加
        private void AddMenuItem(string type)
        {　　
            // Builds an item placed like a built-in label but tagged "True"; it is not recorded in
            // phoneNumberLabels.
            MenuItem m = new MenuItem()
            {
                Header = type,
                Tag = true.ToString()
            };
            m.Click += MenuItem_Click;

            //插入到分隔符之前
            int index = labelBorder.ContextMenu.Items.IndexOf(separatorItem); 
            labelBorder.ContextMenu.Items.Insert(index, m);         
        }
        //添加service菜单项
        private void AddServiceItem(string servicename)
        {
            // Service items are simply appended, so the service menu keeps the order of the
            // AddServiceItem calls.
            MenuItem m = new MenuItem()
            {
                Header = servicename
            };
            m.Click += ServiceMenuItem_Click;
            serviceBorder.ContextMenu.Items.Add(m);
        }
        //service菜单项单击事件
        private void ServiceMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem m = sender as MenuItem;
            servicetypeBlock.Text = m.Header.ToString();
            // Picking a listed service marks the entry as not custom and overwrites any flag left
            // by the label menu.
            isDefineLabel = false;
        }
        //菜单项单击事件
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Tags other than "True" or "False" leave isDefineLabel unchanged.
            MenuItem m = sender as MenuItem;
            typeBlock.Text = m.Header.ToString();
            if (m.Tag.ToString() =="False")
                isDefineLabel = false;
            else if (m.Tag.ToString() == "True")
                isDefineLabel = true;
        }
        //自定义类型菜单项
        private void MenuItem_Define_Click(object sender, RoutedEventArgs e)
        {
            // Swaps the label display for the text box. Clearing the box and focusing it means the
            // LostFocus handler later sees only what the user typed.
            labelBorder.Visibility = Visibility.Hidden;
            defineLabelBox.Visibility = Visibility.Visible;
            defineLabelBox.Text = "";
            defineLabelBox.Focus();
        }
        //自定义service类型菜单项
        private void MenuItem_ServiceDefine_Click(object sender,RoutedEventArgs e)
        {
            serviceBorder.Visibility = Visibility.Hidden;
            servicedefineBox.Visibility = Visibility.Visible;
            servicedefineBox.Text = "";
            servicedefineBox.Focus();
        }
        //类型样式左键点击事件
        private void typeBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Before the menu opens, labels that other rows added to the shared list and that are
            // missing from this menu are inserted. ItemExist is called with false so the search
            // does not change isDefineLabel.
            if (modifywindow.phoneNumberLabels != null && modifywindow.phoneNumberLabels.Count() > 0)
            {
                List<string> labels = modifywindow.phoneNumberLabels.Where(str => ItemExist(str, false) == false).ToList();
                if (labels != null && labels.Count > 0)
                { 
                   foreach (var label in labels)
                   {
                       AddMenuItem(label, true);
                   }
                }
            }
            // sender is expected to be the Border that owns the label ContextMenu; the menu is
            // placed under typeBlock rather than the border.
            var b = sender as Border;
            b.ContextMenu.PlacementTarget = this.typeBlock;
            b.ContextMenu.Placement = PlacementMode.Bottom;
            b.ContextMenu.IsOpen = true; 
        }
        //服务样式左键点击事件
        private void serviceBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var b = sender as Border;
            b.ContextMenu.PlacementTarget = b;
            b.ContextMenu.Placement = PlacementMode.Bottom;
            b.ContextMenu.IsOpen = true;
        }
        //根据菜单中的某一项查找
        private bool ItemExist(string header,bool ChangeSelectInfo)
        {
            // Linear search over the label menu; non-MenuItem entries such as the separator are
            // skipped, and the first header match wins. With ChangeSelectInfo true, the matched
            // item's Tag is copied into isDefineLabel.
            foreach (object obj in labelBorder.ContextMenu.Items)
            {
                if (obj is MenuItem)
                {
                    MenuItem item = obj as MenuItem;
                    if (item.Header.ToString() == header)
                    {
                        if (ChangeSelectInfo)
                        {
                            if (item.Tag.ToString() == "False")
                                isDefineLabel = false;
                            else if (item.Tag.ToString() == "True")
                                isDefineLabel = true;
                        }
                        return true;
                    }
                }
            }
            return false;
        }
        //自定义类型TextBox失去焦点事件
        private void Tex_LostFocus(object sender, RoutedEventArgs e)
        {
            // The typed text becomes the label. If an item with that header exists, ItemExist sets
            // the flag from its Tag; otherwise the text is added as a custom label and the flag is
            // set to true.
            if (!String.IsNullOrEmpty(defineLabelBox.Text))
            {
                typeBlock.Text = defineLabelBox.Text;
                labelBorder.Visibility = Visibility.Visible;
                defineLabelBox.Visibility = Visibility.Hidden;
                if (!ItemExist(defineLabelBox.Text, true))
                {
                    AddMenuItem(defineLabelBox.Text, true);
                    isDefineLabel = true;
                }
            }
            else
            {
                MenuItem item = null;
                // With empty input, the label falls back to the first item after the separator if
                // at least two items follow it. For example, with the separator at index 5 and 8
                // items, 8 > 7 selects index 6; with 7 items, the fallback is Items[0].
                int index = labelBorder.ContextMenu.Items.IndexOf(separatorItem);  //index 表现在第几个菜单项上
                if (labelBorder.ContextMenu.Items.Count > (index + 2))
                {
                    item = labelBorder.ContextMenu.Items[index +1] as MenuItem;
                }
                // Items[0] is also used when the entry after the separator is not a MenuItem.
                if (item == null)  
                    item = labelBorder.ContextMenu.Items[0] as MenuItem;  
                typeBlock.Text = item.Header.ToString();
                // Convert.ToString returns an empty string for a null Tag, so an item without a
                // Tag leaves isDefineLabel unchanged.
                if (Convert.ToString(item.Tag) == "False")
                    isDefineLabel = false;
                else if (Convert.ToString(item.Tag) == "True")
                    isDefineLabel = true;
                labelBorder.Visibility = Visibility.Visible;
                defineLabelBox.Visibility = Visibility.Hidden;
            }
        }
        //自定义service类型TextBox失去焦点事件
        private void Service_Tex_LostFocus(object sender,RoutedEventArgs e)
        {
            if (!String.IsNullOrEmpty(servicedefineBox.Text))
            {
                // Any non-empty text is accepted as a custom service and is not added to the
                // service menu, so it is lost once another service is picked.
                servicetypeBlock.Text = servicedefineBox.Text;
                serviceBorder.Visibility = Visibility.Visible;
                servicedefineBox.Visibility = Visibility.Hidden;
                isDefineLabel = true;
            }
            else
            {
                // With empty input, the service falls back to the first item in the service menu
                // and is marked as not custom.
                MenuItem item = serviceBorder.ContextMenu.Items[0] as MenuItem;
                servicetypeBlock.Text = item.Header.ToString();
                serviceBorder.Visibility = Visibility.Visible;
                servicedefineBox.Visibility = Visibility.Hidden;
                isDefineLabel = false;
            }
        }
        //从父面板中移除本控件
        private void ImageButton_Click(object sender, RoutedEventArgs e)
        {
            // The row removes itself only when it has an owning window and sits directly in a
            // StackPanel; otherwise the click does nothing.
            if (modifywindow != null)
            {
                StackPanel panel = this.Parent as StackPanel;
                if (panel != null)
                    panel.Children.Remove(this);
            }
        }
        #endregion
    }
}
