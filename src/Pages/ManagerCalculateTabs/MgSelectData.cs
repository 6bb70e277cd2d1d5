/*
 * Manager id and period read by the report pages; id 0 means none chosen.
 */
using System.Windows;
using System.Windows.Controls;

namespace AccompanyPC.Pages.ManagerCalculateTabs
{
    public class MgSelectData
    {

        public int ManagerId { get; set; }
        public string StartDt { get; set; }
        public string EndDt { get; set; }

    }

}
