namespace AccompanyPC.Models
{
    /// <summary>
    /// 환자(수혜자) 정보 모델
    /// </summary>
    public class ACCoPatient
    {
        public int PatientId { get; set; }
        public int GuestId { get; set; }
        public string GuestTel { get; set; }
        public string Relationship { get; set; }
        public string Name { get; set; }
        public string Tel { get; set; }
        public string Gender { get; set; }
        public int BirthYear { get; set; }
        public int Age { get; set; }
        public int Weight { get; set; }
        public string RegDt { get; set; }
    }
}
