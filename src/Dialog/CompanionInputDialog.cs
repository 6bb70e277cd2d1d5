/*
 * Collects a companion's name, phone, gender, birth year, weight and relationship in a dialog that
 * disables its owner window while open, and stores the record through
 * MainWindow.dbManager.Patient.RegistCompanion. One constructor starts a new entry tied to a
 * guest, one fills the fields from an existing ACCoPatient for editing, and one only attaches an
 * owner. The registration click checks name and phone, SaveCompanion builds and stores the record,
 * and CloseDialog re-enables the owner, reports the result through ResultCallback and closes.
 */
using AccompanyPC.Models;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace AccompanyPC.Dialog
{
    public partial class CompanionInputDialog : Window
    {
        /// <summary>
        /// Receives false when the close icon is used and true after a save is confirmed; it is
        /// invoked before Close, so the caller gets the result while the window still exists.
        /// </summary>
        public Action<bool?> ResultCallback { get; set; }

        /// <summary>
        /// Relationship text saved with the record; the new-entry constructor replaces it with the
        /// first toggle's caption, edit mode with the stored value, and any relationship toggle
        /// click with that toggle's caption.
        /// </summary>
        private string sRelationShip = "본인";
        /// <summary>
        /// Copied into every saved record; these stay 0 and empty unless the new-entry constructor
        /// sets them.
        /// </summary>
        private int iGuestId = 0;
        private string strGuestPhone = "";

        // 보호자 정보 셋팅에 사용
        private bool bSetCompaniony = false;

        public CompanionInputDialog(Window owner, int guestId, string guestPhoneNumber)
        {
            // 보호자 입력 윈도우 호출.
            InitializeComponent();

            Owner = owner;
            // The owner stays disabled until CloseDialog re-enables it.
            Owner.IsEnabled = false;

            this.Topmost = false;

            tbtMale.IsChecked = true;
            tbtRelation1.IsChecked = true;
            sRelationShip = tbtRelation1.Content.ToString();

            iGuestId = guestId;
            strGuestPhone = guestPhoneNumber;
            
        }

        public CompanionInputDialog(Window owner, ACCoPatient companion)
        {
            // 보호자 정보변경 윈도우 호출.
            InitializeComponent();

            Owner = owner;
            Owner.IsEnabled = false;

            this.Topmost = false;

            // Edit mode makes SaveCompanion send the displayed PatientId instead of 0.
            bSetCompaniony = true;
            tbTitleName.Text = "보호자 정보 변경";
            tbPatientId.Text = companion.PatientId.ToString();
            tbTel.Text = companion.Tel;
            tbName.Text = companion.Name;
            // If the stored gender is neither value, both toggles stay unchecked, and
            // SaveCompanion stores the female value because it only tests the male toggle.
            tbtMale.IsChecked = (companion.Gender == "남");
            tbtFemale.IsChecked = (companion.Gender == "여");
            tbBirthYear.Text = companion.BirthYear.ToString();
            tbWeight.Text = $"{companion.Weight}";
            sRelationShip = companion.Relationship;
            // Only the toggle whose caption equals the stored relationship is checked; an
            // unmatched value leaves all seven unchecked but is still saved unchanged.
            CheckRelation(sRelationShip);
            btRegist.Content = "보호자 정보 변경";
        }

        public CompanionInputDialog(Window owner)
        {
            // 의뢰자를 보호자로 사용할 때.
            InitializeComponent();

            // Unlike the other constructors, this one accepts a null owner; CloseDialog also
            // checks for null before re-enabling it.
            if (owner != null)
            {
                Owner = owner;
                Owner.IsEnabled = false;
            }

            this.Topmost = false;
        }

        private void CloseDialog(bool? owerFlag)
        {
            if (Owner != null)
            {
                Owner.IsEnabled = true;
            }
            ResultCallback?.Invoke(owerFlag);
            Close();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                try
                {
                    // DragMove throws InvalidOperationException when the left button is no longer
                    // down; the exception is ignored so a stray press does not end the dialog.
                    DragMove();
                }
                catch (Exception) { }
            }
        }

        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the press handled stops it bubbling on to ancestor MouseDown handlers.
            e.Handled = true;
        }

        private void Close_MouseUp(object sender, MouseButtonEventArgs e)
        {
            CloseDialog(false);
            e.Handled = true;
        }

        private void TbtMale_OnClick(object sender, RoutedEventArgs e)
        {
            // 성별 - 남자
            tbtMale.IsChecked = true;
            // Clicking an already checked toggle button unchecks it, so each gender handler sets
            // its own button back to true and clears the other, keeping exactly one selected.
            tbtFemale.IsChecked = false;
        }

        private void TbtFemale_OnClick(object sender, RoutedEventArgs e)
        {
            // 성별 - 여자
            tbtFemale.IsChecked = true;
            tbtMale.IsChecked = false;
        }

        private void TbAddress_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // 사용하지 않음.
        }

        private void Registration_OnClick(object sender, RoutedEventArgs e)
        {
            // Name and phone are the only required fields; a failed check shows a non-modal notice
            // and returns before anything is saved.
            if (tbName.Text.Trim().Length == 0)
            {
                ShowInfoDialog dlg = new ShowInfoDialog(this, "알림", "보호자 이름을 입력해 주세요.", "확인", false, "/Images/m_help.png");
                dlg.Show();
                tbName.Focus();
                return;
            }

            if (tbTel.Text.Trim().Length == 0)
            {
                ShowInfoDialog dlg = new ShowInfoDialog(this, "알림", "보호자 연락처를 입력해 주세요.", "확인", false, "/Images/m_help.png");
                dlg.Show();
                return;
            }

            SaveCompanion();
        }

        private void SaveCompanion()
        {
            // 입력된 정보 DB 저장.
            int weight;
            // A failed parse leaves 0, so an empty or non-numeric weight or birth year, such as
            // "abc", is stored as 0.
            int.TryParse(tbWeight.Text.Trim(), out weight);
            int birthYear;
            int.TryParse(tbBirthYear.Text.Trim(), out birthYear);

            // In edit mode PatientId comes from the displayed text through int.Parse, which throws
            // if that text is not a whole number; otherwise 0 is sent.
            ACCoPatient patient = new ACCoPatient()
            {
                GuestId = iGuestId,
                GuestTel = strGuestPhone,
                PatientId = this.bSetCompaniony ? int.Parse(this.tbPatientId.Text) : 0,
                Name = tbName.Text.Trim(),
                Tel = tbTel.Text.Trim(),

                Gender = (tbtMale.IsChecked.HasValue && tbtMale.IsChecked.Value) ? "남" : "여",
                BirthYear = birthYear,
                Weight = weight,
                Relationship = sRelationShip
            };

            bool isSuccess = false;
            // isSuccess is the only outcome checked; the record itself is not read back.
            MainWindow.dbManager.Patient.RegistCompanion(patient, out isSuccess);
            if (isSuccess)
            {
                ShowInfoDialog dlg = new ShowInfoDialog(this, "알림", "정보를 저장하였습니다.", "확인", false, "/Images/m_help.png")
                {
                    ResultCallback = isClosed =>
                    {
                        // The dialog closes with true only when the notice reports true; any other
                        // result leaves it open for further edits.
                        if (isClosed == true)
                        {
                            CloseDialog(true);
                        }
                    }
                };
                dlg.Show();
            }
            else
            {
                ShowInfoDialog dlg = new ShowInfoDialog(this, "알림", "입력된 정보를 저장하지 못했습니다.", "확인", false, "/Images/m_help.png");
                dlg.Show();
            }
        }

        private void TbtRelationShip_OnClick(object sender, RoutedEventArgs e)
        {
            // The clicked toggle's caption becomes the relationship, then CheckRelation unchecks
            // the others.
            sRelationShip = ((ToggleButton)sender).Content.ToString();
            CheckRelation(sRelationShip);
        }

        private void CheckRelation(string relationStr)
        {
            // Every toggle is recomputed from relationStr alone, so the result does not depend on
            // which toggles were checked before.
            tbtRelation1.IsChecked = (tbtRelation1.Content.ToString() == relationStr);
            tbtRelation2.IsChecked = (tbtRelation2.Content.ToString() == relationStr);
            tbtRelation3.IsChecked = (tbtRelation3.Content.ToString() == relationStr);
            tbtRelation4.IsChecked = (tbtRelation4.Content.ToString() == relationStr);
            tbtRelation5.IsChecked = (tbtRelation5.Content.ToString() == relationStr);
            tbtRelation6.IsChecked = (tbtRelation6.Content.ToString() == relationStr);
            tbtRelation7.IsChecked = (tbtRelation7.Content.ToString() == relationStr);
        }
    }
}
