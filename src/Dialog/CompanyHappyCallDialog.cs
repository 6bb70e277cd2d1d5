/*
 * Shows a member company's organization path and lets the user maintain its inbound numbers, the
 * dialed numbers used to find which company a call belongs to. The constructor loads both from
 * MainWindow.dbManager.Company and binds the numbers to lbInboundTel through an
 * ObservableCollection, so the add and delete handlers only change that collection after the
 * database call succeeds. Each close button goes through CloseDialog, which re-enables an owner if
 * one was set, reports a result through ResultCallback and closes.
 */
using AccompanyPC.Models;
using Microsoft.Web.WebView2.Core;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

namespace AccompanyPC.Dialog
{
    public partial class CompanyHappyCallDialog : Window
    {
        public Action<bool?> ResultCallback { get; set; }

        private ACCoCompany companyInfo = null;

        private ObservableCollection<InboundTelItem> inboundTelList = null;

        public CompanyHappyCallDialog(ACCoCompany companyInfo)
        {
            this.companyInfo = companyInfo;
            this.Topmost = false;
            
            // putCompanyInfo and putInboundTelList write to named controls, so they must run after
            // InitializeComponent creates them.
            InitializeComponent();

            this.putCompanyInfo();
            this.putInboundTelList();
        }

        /// <summary>
        /// 회원사의 착신 번호(걸려온 전화의 회사를 찾는 DNIS 번호)를 inboundTelList 에 채운다.
        /// </summary>
        private void putInboundTelList()
        {
            inboundTelList = MainWindow.dbManager.Company.GetInbountTel(companyInfo.co_id);
            // The list box shows this same ObservableCollection, so Add and Remove on it refresh
            // the display without rebinding.
            lbInboundTel.ItemsSource = inboundTelList;
        }

        private void BtInboundTelAdd_Click(object sender, RoutedEventArgs e)
        {
            string tel = tbInboundTel.Text.Trim();
            if (tel.Length == 0)
            {
                new ShowInfoDialog(this, "알림", "착신 번호를 입력해 주세요.", "확인").Show();
                return;
            }
            // Only a result with sql_result true is added; a null or failed result shows sql_msg
            // when present, otherwise a fixed message, and keeps the typed number in the box.
            InboundTelItem result = MainWindow.dbManager.Company.RegisterInbountTel(0, companyInfo.co_id, tel);
            if (result != null && result.sql_result)
            {
                inboundTelList.Add(result);
                tbInboundTel.Text = "";
            }
            else
            {
                new ShowInfoDialog(this, "알림", result?.sql_msg ?? "착신 번호를 등록하지 못했습니다.", "확인").Show();
            }
        }

        private void BtInboundTelDelete_Click(object sender, RoutedEventArgs e)
        {
            // The pattern match rejects both an empty selection and an item of another type before
            // any delete is sent.
            if (!(lbInboundTel.SelectedItem is InboundTelItem item))
            {
                new ShowInfoDialog(this, "알림", "삭제할 착신 번호를 선택해 주세요.", "확인").Show();
                return;
            }
            // The row is identified by co_id and item.nid; the local item is removed only after
            // the database reports success.
            InboundTelItem result = MainWindow.dbManager.Company.DeleteInbountTel(companyInfo.co_id, item.nid);
            if (result != null && result.sql_result)
            {
                inboundTelList.Remove(item);
            }
            else
            {
                new ShowInfoDialog(this, "알림", result?.sql_msg ?? "착신 번호를 삭제하지 못했습니다.", "확인").Show();
            }
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                try
                {
                    // DragMove throws when the left button is already released; the exception is
                    // ignored.
                    DragMove();
                }
                catch (Exception)
                {
                }
            }
        }

        private void CloseDialog(bool? ownerFlag)
        {
            // The constructor sets no Owner, so an owner is re-enabled only if the caller assigned
            // one.
            if (Owner != null)
            {
                Owner.IsEnabled = true;
            }
            ResultCallback?.Invoke(ownerFlag);
            Close();
        }

        private void BtClose_OnClick(object sender, RoutedEventArgs e)
        {
            // This close reports null, while BtClose_Click and BtHappyCallSave_Click report true.
            CloseDialog(null);
        }

        private void putCompanyInfo()
        {

            // Names are joined as "name. " segments, group first, then center, jisa and member
            // only when their co_id is positive; e.g. group "A", center 3 "B", jisa 0, member 7
            // "C" gives "A. B. C. ".
            string organization = companyInfo.coGroup.co_name + ". ";

            if (companyInfo.coCenter.co_id > 0)
            {
                organization = organization + companyInfo.coCenter.co_name + ". ";
            }

            if (companyInfo.coJisa.co_id > 0)
            {
                organization = organization + companyInfo.coJisa.co_name + ". ";
            }

            if (companyInfo.coMember.co_id > 0)
            {
                organization = organization + companyInfo.coMember.co_name + ". ";
            }

            tbOrganization.Text = organization;
        }

        private void BtClose_Click(object sender, RoutedEventArgs e)
        {
            CloseDialog(true);
        }

        private void BtHappyCallSave_Click(object sender, RoutedEventArgs e)
        {
            CloseDialog(true);
        }
    }
}
