/*
 * Lets the user pick one image, either from lists of resource images grouped by source in a combo
 * box, or from an image file on disk. SetResourceItems must be called before the dialog loads,
 * because OnLoaded reads the sources only once to fill the combo. combo_SelectionChanged rebuilds
 * the list from the chosen source's URIs. Choosing a list entry or a file sets Image and URI and
 * shows a preview and the file name, and OK closes with true only once URI is set. Captions switch
 * to Japanese when the region code is "jp".
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using cssys;
using SSys;

namespace ImagePickerDialog
{
    /// <summary>
    /// ImagePickerDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class ImagePickerDialog : SDialog
    {
        /// <summary>
        /// Image and URI hold the latest choice from either the list or a file, and they are the
        /// dialog's result. Both stay null until something is chosen.
        /// </summary>
        public BitmapImage? Image { get; private set; }
        public Uri? URI { get; private set; }
        ResourceItem[]? _resources = null;

        /// <summary>
        /// イメージファイルが選択されていない場合に表示するメッセージ
        /// </summary>
        public string? NoSelectionImageFileMessage { get; set; } = null;

        /// <summary>
        /// The region is read once at construction, and the caption properties compare it with
        /// "jp".
        /// </summary>
        string _region;
        public ImagePickerDialog()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            _region = SCulture.GetRegionCode();
        }

        /// <summary>
        /// 表示するリソースアイテムの設定
        /// </summary>
        /// <param name="items"></param>
        public void SetResourceItems(ResourceItem[] items)
        {
            // Only OnLoaded reads this field, so items set after loading are not shown.
            _resources = items;
        }

        public class ResourceItem
        {
            public string? Title { get; set; }
            // null,"" なら実行プログラムのassembliesから検索
            public string? DllName { get; set; }
            public string? Filter { get; set; }
        }

        ObservableCollection<Item> _listItems = new ObservableCollection<Item>();
        class Item
        {
            public BitmapImage? Image { get; set; }
            public string? Name { get; set; }
            public Uri? URI { get; set; }
            /// <summary>
            /// The setter is write-only. One assignment loads the bitmap, takes the display name
            /// from the path and stores the URI.
            /// </summary>
            public Uri? ImageUri
            {
                set
                {
                    Image = new BitmapImage(value);
                    var path = SPath.FromPath(value.ToString());
                    Name = path.Name;
                    URI = value;
                }
            }
        }

        // 初期化
        void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (_resources != null)
            {
                foreach (var item in _resources)
                {
                    var comboItem = new ComboBoxItem();
                    comboItem.Content = item.Title;
                    // The Tag holds the ResourceItem so combo_SelectionChanged can read the source
                    // back from the selected entry.
                    comboItem.Tag = item;
                    _combo.Items.Add(comboItem);
                }
                _combo.SelectedIndex = 0;
            }
            // The list is bound to the observable collection, so Clear and Add in
            // combo_SelectionChanged update it directly.
            _list.ItemsSource = _listItems;

            // When a message is given, the file button is disabled and the message becomes its
            // tooltip.
            if (NoSelectionImageFileMessage != null)
            {
                _selectImageFile.ToolTip = NoSelectionImageFileMessage;
                _selectImageFile.IsEnabled = false;
            }

            _okBtn.Content = OkBtn;
            _cancelBtn.Content = CancelBtn;
            _selectImageFileP.Content = SelectImageFile;
        }

        // 終了
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Button? btn = sender as Button;
            // Buttons are told apart by Tag: "FileLoad" opens a file, "OK" accepts, and any other
            // tag cancels.
            if (btn.Tag.ToString() == "FileLoad")
            {
                // ファイル選択ダイアログ
                Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
                dialog.Title = "イメージ読み込み";
                dialog.Filter = "画像ファイル|*.png;*.bmp;*.jpg;*.jpeg";
                if (dialog.ShowDialog() == true)
                {
                    URI = Resource.Uri(SPath.FromPath(dialog.FileName));
                    _image.Source = Image = new BitmapImage(URI);
                    _uri.Text = SPath.FromUri(URI).Name;
                    // Clearing the list selection removes the old highlight. list_SelectionChanged
                    // ignores the null selection, so the file choice is kept.
                    _list.SelectedIndex = -1;
                }
            }
            else if (btn.Tag.ToString() == "OK")
            {
                // 選択中のイメージが見つからない
                if (URI == null)
                {
                    // The dialog stays open, so the user can still choose an image.
                    MessageBox.Show("イメージが選択されていません。", "エラー");
                }
                else
                    DialogResult = true;
            }
            else
                DialogResult = false;
        }

        // 表示リソースDLLの変更
        private void combo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var item = (ComboBoxItem)_combo.SelectedItem;
            var res = item.Tag as ResourceItem;

            // The list is emptied first, so images from the previous source do not remain.
            _listItems.Clear();
            IEnumerable<Uri> uris = null;
            if ((res.DllName == null) || (res.DllName == ""))
            {
                uris = Resource.EnumerateResourceFiles(res.Filter);
            }
            else
            {
                uris = Resource.EnumerateResourceFiles(res.DllName, res.Filter);
            }
            // Each URI becomes one Item, whose ImageUri setter loads the bitmap and name.
            foreach (var uri in uris)
            {
                var listItem = new Item();
                listItem.ImageUri = uri;
                _listItems.Add(listItem);
            }
        }

        // リストアイテムが選択された
        private void list_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var item = _list.SelectedItem as Item;
            if (item != null)
            {
                _image.Source = Image = new BitmapImage(item.URI);
                URI = item.URI;
                _uri.Text = SPath.FromUri(URI).Name;
            }
        }

        /// <summary>
        /// These captions are applied to the buttons in OnLoaded.
        /// </summary>
        protected string OkBtn => _region == "jp" ? "設定" : "OK";
        protected string CancelBtn => _region == "jp" ? "キャンセル" : "Cancel";
        protected string SelectImageFile => _region == "jp" ? "イメージファイル選択" : "Select image file";
    }
}
