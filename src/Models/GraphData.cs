/*
 * Row types for charts. Each constructor trims a date string to its month-day part, appends the
 * "dateSuffix" application resource, and stores integer series values beside the label.
 * GraphStateData carries six values per row, GraphRegData carries two, and GraphData holds
 * nothing.
 */
using System.Windows;

namespace AccompanyPC.Models
{
    public class GraphData
    {
        public GraphData()
        {
        }
    }

    public class GraphStateData
    {
        public GraphStateData(string dt, int date1, int date2, int date3, int date4, int date5, int date6)
        {
            // Substring(5, 5) keeps characters 5 through 9, so a "yyyy-MM-dd" string yields
            // "MM-dd". A dt shorter than ten characters throws, and Application.Current must exist
            // when this runs.
            this.Dt = $"{dt.Substring(5, 5)}{Application.Current.Resources["dateSuffix"]}";

            this.Date1 = date1;
            this.Date2 = date2;
            this.Date3 = date3;
            this.Date4 = date4;
            this.Date5 = date5;
            this.Date6 = date6;

        }

        private string dt;
        private int date1;
        private int date2;
        private int date3;
        private int date4;
        private int date5;
        private int date6;

        public string Dt { get => dt; set => dt = value; }
        public int Date1 { get => date1; set => date1 = value; }
        public int Date2 { get => date2; set => date2 = value; }
        public int Date3 { get => date3; set => date3 = value; }
        public int Date4 { get => date4; set => date4 = value; }
        public int Date5 { get => date5; set => date5 = value; }
        public int Date6 { get => date6; set => date6 = value; }

    }

    public class GraphRegData
    {
        public GraphRegData(string dt, int managerRegDt, int guestRegDt)
        {
            // Same label trimming as GraphStateData, with the same ten-character minimum for dt.
            this.Dt = $"{dt.Substring(5, 5)}{Application.Current.Resources["dateSuffix"]}";

            this.ManagerRegDt = managerRegDt;
            this.GuestRegDt = guestRegDt;

        }

        private string dt;
        private int managerRegDt;
        private int guestRegDt;

        public string Dt { get => dt; set => dt = value; }
        public int ManagerRegDt { get => managerRegDt; set => managerRegDt = value; }
        public int GuestRegDt { get => guestRegDt; set => guestRegDt = value; }

    }
}
