namespace AccompanyPC.LanguageLocalization
{
    /// <summary>
    /// 화면 문구
    /// </summary>
    public static class Resource
    {
        public static string GoingToHospital { get { return "병원행"; } }
    }
}
