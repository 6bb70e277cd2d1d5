using System;
using System.Windows;
using System.Windows.Input;

namespace AccompanyPC.Dialog
{
    /// <summary>
    /// 키워드로 장소/주소를 검색해 하나를 고르는 창. 고르면 SelectedAddress 에 담고 true 를 돌려준다.
    /// </summary>
    public partial class AddressSearch : Window
    {
        public Action<bool?> ResultCallback { get; set; }

        public AddressPlace SelectedAddress { get; private set; }

        public AddressSearch(Window owner, bool isHospital = false)
        {
            InitializeComponent();
            Owner = owner;
            Title = isHospital ? "의료기관 검색" : "주소 검색";
            // Focus goes to the keyword box after loading, so typing can start at once.
            Loaded += (s, e) => TbKeyword.Focus();
        }

        private void BtSearch_Click(object sender, RoutedEventArgs e)
        {
            // A blank or whitespace-only keyword does nothing, and the previous results stay
            // shown.
            if (TbKeyword.Text.Trim().Length == 0) return;
            try
            {
                DgPlaces.ItemsSource = AddressPlace.Search(TbKeyword.Text.Trim());
            }
            catch (Exception ex)
            {
                // A failed search shows a message and leaves the window open for another try.
                new ShowInfoDialog(this, "알림", "주소 검색에 실패했습니다.\n" + ex.Message).Show();
            }
        }

        private void TbKeyword_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter runs the same search as the button.
            if (e.Key == Key.Enter) BtSearch_Click(sender, e);
        }

        private void BtSelect_Click(object sender, RoutedEventArgs e)
        {
            // With no row selected, nothing happens and no callback runs.
            if (!(DgPlaces.SelectedItem is AddressPlace place)) return;
            SelectedAddress = place;
            // The window closes before the callback runs, and SelectedAddress is already set by
            // then. Closing from the title bar runs no callback.
            Close();
            ResultCallback?.Invoke(true);
        }

        private void BtClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
            ResultCallback?.Invoke(false);
        }
    }
}
