namespace AccompanyPC.Properties
{
    /// <summary>
    /// 사용자별로 저장되는 화면 설정
    /// </summary>
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default => defaultInstance;

        /// <summary>
        /// 정산창 고정 (OrderInputDialog 가 처음에 정산창을 붙여 두므로 기본값은 True)
        /// </summary>
        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("True")]
        public bool ChargeSnap
        {
            get => (bool)this["ChargeSnap"];
            set => this["ChargeSnap"] = value;
        }
    }
}
